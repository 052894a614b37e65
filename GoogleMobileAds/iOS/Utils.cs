using GoogleMobileAds.Api;
using System;

namespace GoogleMobileAds.iOS
{
    internal class Utils
    {
        public Utils()
        {
        }

        /// <summary>
        /// Returns the native request handle that every call below writes into.
        /// </summary>
        public static IntPtr BuildAdRequest(AdRequest request)
        {
            IntPtr intPtr = Externs.GADUCreateRequest();
            foreach (string current in request.Keywords)
            {
                Externs.GADUAddKeyword(intPtr, current);
            }
            foreach (string current2 in request.TestDevices)
            {
                Externs.GADUAddTestDevice(intPtr, current2);
            }
            // Optional fields are sent only when set, so unset ones keep the native defaults.
            if (request.Birthday.HasValue)
            {
                // The native call takes year, month and day as separate ints, so the time of day
                // is dropped.
                DateTime value = request.Birthday.GetValueOrDefault();
                Externs.GADUSetBirthday(intPtr, value.Year, value.Month, value.Day);
            }
            if (request.Gender.HasValue)
            {
                Externs.GADUSetGender(intPtr, (int)request.Gender.GetValueOrDefault());
            }
            if (request.TagForChildDirectedTreatment.HasValue)
            {
                Externs.GADUTagForChildDirectedTreatment(intPtr, request.TagForChildDirectedTreatment.GetValueOrDefault());
            }
            foreach (var current3 in request.Extras)
            {
                Externs.GADUSetExtra(intPtr, current3.Key, current3.Value);
            }
            // The agent string is fixed and is sent on every request, whatever the request holds.
            Externs.GADUSetRequestAgent(intPtr, "unity-3.0.3");
            return intPtr;
        }
    }
}
