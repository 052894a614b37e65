/*
 * Converts a managed AdRequest into a native request handle by creating an empty native request
 * and copying each field onto it through Externs calls. The caller receives the raw pointer.
 */
using GoogleMobileAds.Api;
using System;

namespace GoogleMobileAds.iOS
{
    internal class Utils
    {
        public static IntPtr BuildAdRequest(AdRequest request)
        {
            IntPtr requestPtr = Externs.GADUCreateRequest();
            foreach (string keyword in request.Keywords)
            {
                Externs.GADUAddKeyword(requestPtr, keyword);
            }
            foreach (string testDevice in request.TestDevices)
            {
                Externs.GADUAddTestDevice(requestPtr, testDevice);
            }
            // Optional fields are forwarded only when set, so unset values leave whatever the
            // native request starts with.
            if (request.Birthday.HasValue)
            {
                DateTime birthday = request.Birthday.GetValueOrDefault();
                Externs.GADUSetBirthday(requestPtr, birthday.Year, birthday.Month, birthday.Day);
            }
            if (request.Gender.HasValue)
            {
                // The gender enum crosses the native boundary as its integer value.
                Externs.GADUSetGender(requestPtr, (int)request.Gender.GetValueOrDefault());
            }
            if (request.TagForChildDirectedTreatment.HasValue)
            {
                Externs.GADUTagForChildDirectedTreatment(requestPtr, request.TagForChildDirectedTreatment.GetValueOrDefault());
            }
            foreach (var extra in request.Extras)
            {
                Externs.GADUSetExtra(requestPtr, extra.Key, extra.Value);
            }
            // The request agent is tagged after all the request data has been copied.
            Externs.GADUSetRequestAgent(requestPtr, "unity-3.0.3");
            return requestPtr;
        }
    }
}
