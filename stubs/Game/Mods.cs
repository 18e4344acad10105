/*
 * Stand-in mods that the game's stand-in loads beside the configurator, as plain as they can be:
 * one with no config, named by ModsWithoutConfig by default, and one with an entry for each editor.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace Game
{
    public enum Mood { Happy, Sleepy, Grumpy }

    [BepInPlugin("modauthor.pikuniku.pikucolor", "Piku Color", "1.0.0")]
    public class PikuColor : BaseUnityPlugin
    {
        public Color tint = new Color(1f, 0.5f, 0f, 1f);
        public float speed = 1.5f;
        public bool sparkles = true;
        public static int lives = 3;
        public string nickname = "Piku";
        public Mood mood = Mood.Happy;
        public KeyCode danceKey = KeyCode.D;

        // Skipped by the configurator.
        public const int Build = 7;
        public readonly int seed = 42;
        public int Score { get; set; }
        public Vector2 home;

        private void Dance()
        {
        }
    }

    [BepInPlugin("modauthor.pikuniku.hatshop", "Hat Shop", "1.0.0")]
    public class HatShop : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("General", "Enabled", true, "Sell hats in the village.");
            Config.Bind("General", "Hats", 3,
                new ConfigDescription("Hats on the shelf.", new AcceptableValueRange<int>(1, 10)));
            Config.Bind("General", "Discount", 0.25f, "Part of the price taken off.");
            Config.Bind("General", "Gold", 100.5, "Gold in the till.");
            Config.Bind("General", "Greeting", "Nice hat!", "What the shopkeeper says.");
            Config.Bind("General", "Mood", Mood.Sleepy, "How the shopkeeper feels.");
            Config.Bind("Keys", "ShopKey", KeyCode.H, "Key that opens the shop.");
        }
    }
}
