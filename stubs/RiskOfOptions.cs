// Stand-in for the options-menu mod (RiskOfOptions, .Options, .OptionConfigs): the menu keeps the
// description, the icon and the options in the order given, so the host can list them and press
// the buttons. Nothing is drawn.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;
using UnityEngine;
using UnityEngine.Events;

namespace RiskOfOptions
{
    /// <summary>
    /// This stub keeps a single description, icon and option list for all mods, and SetModIcon
    /// ignores modGuid and modName. RiskOfOptions files each of these under the mod it belongs to.
    /// </summary>
    public static class ModSettingsManager
    {
        public static string Description { get; private set; }
        public static Sprite Icon { get; private set; }

        /// <summary>Host: the options, in order.</summary>
        public static readonly List<BaseOption> Options = new List<BaseOption>();

        public static void SetModDescription(string description) => Description = description;
        public static void AddOption(BaseOption option) => Options.Add(option);
        public static void SetModIcon(Sprite iconSprite, string modGuid, string modName) => Icon = iconSprite;
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class StepSliderConfig
    {
        public float min, max, increment;
        public string FormatString;
    }

    public class SliderConfig
    {
        public float min, max;
        public string FormatString;
    }

    public class IntSliderConfig
    {
        public int min, max;
    }
}

namespace RiskOfOptions.Options
{
    using RiskOfOptions.OptionConfigs;

    public abstract class BaseOption
    {
        /// <summary>The setting that the option changes; null for a button.</summary>
        public ConfigEntryBase Entry { get; }
        /// <summary>The slider's range, if any.</summary>
        public object Config { get; }

        protected BaseOption(ConfigEntryBase entry, object config)
        {
            Entry = entry;
            Config = config;
        }
    }

    public class CheckBoxOption : BaseOption { public CheckBoxOption(ConfigEntry<bool> entry) : base(entry, null) { } }
    public class ChoiceOption : BaseOption { public ChoiceOption(ConfigEntryBase entry) : base(entry, null) { } }
    public class KeyBindOption : BaseOption { public KeyBindOption(ConfigEntry<KeyboardShortcut> entry) : base(entry, null) { } }
    public class StepSliderOption : BaseOption { public StepSliderOption(ConfigEntry<float> entry, StepSliderConfig config) : base(entry, config) { } }
    public class SliderOption : BaseOption { public SliderOption(ConfigEntry<float> entry, SliderConfig config) : base(entry, config) { } }
    public class IntSliderOption : BaseOption { public IntSliderOption(ConfigEntry<int> entry, IntSliderConfig config) : base(entry, config) { } }

    public class GenericButtonOption : BaseOption
    {
        public string Name { get; }
        public string Category { get; }
        public string Description { get; }
        public string ButtonText { get; }
        public UnityAction OnButtonPressed { get; }

        public GenericButtonOption(string name, string category, string description, string buttonText, UnityAction onButtonPressed)
            : base(null, null)
        {
            Name = name;
            Category = category;
            Description = description;
            ButtonText = buttonText;
            OnButtonPressed = onButtonPressed;
        }
    }
}
