/*
 * Holds the game's global state as static fields and loads the CSV tables that feed it. Init must
 * run first: it fills chara, item, stagedata and the lang dictionary, which GetLang, Rep and
 * LoadFloorData then read. LoadFloorData takes the row for the current stage and copies its
 * columns, indexed by STAGE_ELEMENT, into the enemy fields. Text lookups choose column 1 or column
 * 2 of a lang row by User.language.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SylaRiaFramework
{
  /// <summary>
  /// The game's shared state: progress, flags and the CSV tables under Resources/csv.
  /// </summary>
  public static class App
  {
    /// <summary>
    /// These are column indexes into a stage row, in table order. The ENEMY_IDS cell holds ids
    /// joined by '|'.
    /// </summary>
    public enum STAGE_ELEMENT { ID, NEXT, IN_STORY_ID, ENEMY_IDS, EVO, HP, GOLD, DAMAGE, SPEED, APPEAR_MIN, APPEAR_MAX }

    public static string[][] chara, item, stagedata;
    /// <summary>
    /// The dictionary is empty until Init, so GetLang and Rep find no keys before then.
    /// </summary>
    static Dictionary<string, string[]> lang = new Dictionary<string, string[]>();

    public static long floor, stage, stopFloor, norma, tapCnt;
    public static int loopcnt, winCnt, loseCnt, enemyEncountCnt, charaClassNum, spAttackID, spAttackMax, backgroundID, BGM_ID;
    public static int naviID, selectStoryID, storyPage, enemyEvo, enemyAppearMin, enemyAppearMax;
    public static int StoryPageMAX = 10;
    public static double prod, ruikeiProd, highProd, prodSpeed, prodBoostSpeed = 1, ruikeiDamage, highDamage, touchRuikeiDamage;
    public static double playerHP, EnemyMAXHP, enemyGold, enemyDamage, resumeTimer, oldResumeTimer, expUP, tapUP;
    public static float boostTimer, spAttackTimer, enemySpeed;
    public static string firstTimePlay = string.Empty, sceneName = string.Empty;
    public static int[] charaNum, itemNum, cntLookedStory, enemyIDs;
    public static double[] charaSpeed;
    public static bool[] isTutorial, isAnnotation;
    public static bool autoTap, enableSPAbility, enableSPAutoProd, isInit, isFinish, isNegativeFeedBack, isUpdatedCharaSpeed;
    public static bool isClearAnim, isCoinGetAnim, isEffectAnim, isGameOverAnim, isInputWait, isLoadingAnim, isMenuOpen;
    public static bool isMesBoxClick, isNextStageAnim, isRetryStageAnim, isStageStartAnim, isStoryModeAnim, isTouchAble, isTutorialPopupAnim;
    public static GameObject nowPopupObj, nowWindowObj;

    /// <summary>
    /// Loads the tables; isInit turns true once they are in.
    /// </summary>
    public static void Init()
    {
      chara = LoadCSV("csv/chara");
      item = LoadCSV("csv/item");
      stagedata = LoadCSV("csv/stage");
      // Rows are keyed on their first column. Two rows with the same key make ToDictionary throw,
      // and isInit then stays false.
      lang = LoadCSV("csv/lang").ToDictionary(row => row[0]);
      isInit = true;
    }

    static string[][] LoadCSV(string path)
    {
      // Carriage returns are removed and blank lines skipped, so CRLF files and a trailing newline
      // give no empty rows. Fields are split on every comma with no quoting, so a cell cannot
      // contain a comma. A missing asset makes Resources.Load return null, and .text then throws.
      return Resources.Load<TextAsset>(path).text.Replace("\r", "").Split('\n')
        .Where(line => line != string.Empty).Select(line => line.Split(',')).ToArray();
    }

    public static string GetLang(string key)
    {
      string[] row;
      // Japanese reads column 1 and any other language reads column 2. A missing key or a row too
      // short for the column gives an empty string.
      int column = User.language == "Japanese" ? 1 : 2;
      return lang.TryGetValue(key, out row) && row.Length > column ? row[column] : string.Empty;
    }

    /// <summary>
    /// Replaces each %key% that names a lang key with its text.
    /// </summary>
    public static string Rep(string text)
    {
      // A %word% whose word is not a lang key is left unchanged: "%gold% x" keeps "%gold%" unless
      // lang has gold.
      return Regex.Replace(text, "%(\\w+)%", m => lang.ContainsKey(m.Groups[1].Value) ? GetLang(m.Groups[1].Value) : m.Value);
    }

    /// <summary>
    /// Sets the enemy values from the current stage's row.
    /// </summary>
    public static void LoadFloorData()
    {
      // stage counts from 1, so stage 1 reads row 0. Stage 0, or a stage past the end of the
      // table, throws.
      string[] row = stagedata[stage - 1];
      // "3|5|8" gives [3, 5, 8]. An empty cell makes int.Parse throw.
      enemyIDs = row[(int)STAGE_ELEMENT.ENEMY_IDS].Split('|').Select(id => int.Parse(id)).ToArray();
      enemyEvo = int.Parse(row[(int)STAGE_ELEMENT.EVO]);
      // InvariantCulture keeps '.' as the decimal point whatever the device's locale is.
      EnemyMAXHP = double.Parse(row[(int)STAGE_ELEMENT.HP], CultureInfo.InvariantCulture);
      enemyGold = double.Parse(row[(int)STAGE_ELEMENT.GOLD], CultureInfo.InvariantCulture);
      enemyDamage = double.Parse(row[(int)STAGE_ELEMENT.DAMAGE], CultureInfo.InvariantCulture);
      enemySpeed = float.Parse(row[(int)STAGE_ELEMENT.SPEED], CultureInfo.InvariantCulture);
      enemyAppearMin = int.Parse(row[(int)STAGE_ELEMENT.APPEAR_MIN]);
      enemyAppearMax = int.Parse(row[(int)STAGE_ELEMENT.APPEAR_MAX]);
    }
  }

  public enum CHARA_CSV { ID, NAME, SPEED, BASE }
  public enum ITEM_CSV { ID, NAME, NUM }
  public enum TUTORIAL_GROUP { TAP, BACK_FLOOR, BOSS, SHOP, STORY, SHARE, GAME_OVER }
  public enum ItemKind { SPAttack = 4 }
}
