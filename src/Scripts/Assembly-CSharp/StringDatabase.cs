using UnityEngine;

/// <summary>
/// Holds shared StringManager.String values, each created once from a constant key string through
/// the type's conversion from string, so callers use these fields instead of repeating the keys.
/// </summary>
public class StringDatabase {
    public static readonly StringManager.String maxed = "SKILL_MAXED";
    public static readonly StringManager.String buyNextLevel = "BUY_NEXTLEVEL";
    public static readonly StringManager.String notEnoughGold = "NOT_ENOUGH_GOLD";
    public static readonly StringManager.String currentLevel = "CURRENT_LEVEL";
    public static readonly StringManager.String nextLevel = "NEXT_LEVEL";
    public static readonly StringManager.String gold = "GOLD";
    public static readonly StringManager.String nomerchant = "NO_MERCHANT";
    public static readonly StringManager.String buyItem = "BUY_ITEM";
    public static readonly StringManager.String merchantAd = "MERCHANT_AD";
    public static readonly StringManager.String continueForGold = "CONTINUE";
    public static readonly StringManager.String orcBubble = "ORC_BUBBLE";
    public static readonly StringManager.String orcFinishedBubble = "ORC_FINISHED_BUBBLE";
}
