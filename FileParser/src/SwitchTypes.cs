using System.Collections.Generic;

namespace FileParser
{
    /// <summary>
    /// This is a switch that holds the number of tabs needed to read the next element in our byte array.
    /// Its a storage of Key -> Value pairs where the key is how many tabs, and value is a list of types
    /// that need that many tabs.
    /// </summary>
    public static class SwitchTypes
    {
        /// <summary>
        /// Each type name should appear under only one key, since the value is the step count for
        /// that type. A type found under no key is not in the switch, and its items are kept as an
        /// UnknownItem instead. The field is public, static and mutable, so any caller can add or
        /// change entries for every reader. For example, a MeleeWeaponResource element is read 27
        /// tabs on, while an ExperienceReward needs only 2.
        /// </summary>
        public static Dictionary<int, List<string>> tabCounts = new Dictionary<int, List<string>>()
        {
            {
                2,
                new List<string>{ "ExperienceReward" }
            },
            {
                3,
                new List<string>()
                {
                    "CommunityBuffResource",
                    "FacilitySlotBuffResource",
                    "RadioCategoryDefinition"
                }
            },
            {
                4,
                new List<string>{ "CharacterBuffResource" }
            },
            {
                5,
                new List<string>()
                {
                    "CharacterHeroBonusResource",
                    "SiteLootExpectationEntry",
                    "ZoomModeResource"
                }
            },
            {
                8,
                new List<string>{ "CharacterVoice" }
            },
            {
                9,
                new List<string>{ "LeaderTypeResource" }
            },
            {
                14,
                new List<string>{ "CharacterTraitResource" }
            },
            {
                20,
                new List<string>{ "RadioCommandDefinition" }
            },
            {
                27,
                new List<string>{ "MeleeWeaponResource" }
            },
            {
                102,
                new List<string>{ "RangedWeaponResource" }
            },
        };
    }
}
