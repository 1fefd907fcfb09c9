// Stand-in for LethalCompanyInputUtils, the mod that lets other mods declare rebindable actions: a small
// working replacement. LcInputActions builds its asset from CreateInputActions, then calls OnAssetLoaded;
// each action gets one keyboard-and-mouse binding.
using LethalCompanyInputUtils.BindingPathEnums;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils
{
    /// <summary>The replacement's plug-in identity, which the host registers as loaded.</summary>
    public static class LethalCompanyInputUtilsPlugin
    {
        public const string ModId = "com.rune580.LethalCompanyInputUtils";
    }
}

namespace LethalCompanyInputUtils.BindingPathEnums
{
    public enum MouseControl
    {
        LeftButton,
        RightButton
    }

    public enum KeyboardControl
    {
        F1
    }
}

namespace LethalCompanyInputUtils.Api
{
    public abstract class LcInputActions
    {
        protected LcInputActions()
        {
            var builder = new InputActionMapBuilder();
            CreateInputActions(builder);
            Asset = builder.Asset;
            OnAssetLoaded();
        }

        public InputActionAsset Asset { get; }

        public virtual void CreateInputActions(in InputActionMapBuilder builder)
        {
        }

        public virtual void OnAssetLoaded()
        {
        }
    }

    public class InputActionMapBuilder
    {
        internal InputActionAsset Asset { get; } = new();

        public ActionBindingBuilder NewActionBinding() => new(this);
    }

    public class ActionBindingBuilder(InputActionMapBuilder mapBuilder)
    {
        private const string KeyboardAndMouse = "KeyboardAndMouse";

        private string _id = "";
        private InputActionType _type;
        private string _kbmPath = "";

        public ActionBindingBuilder WithActionId(string id)
        {
            _id = id;
            return this;
        }

        public ActionBindingBuilder WithActionType(InputActionType type)
        {
            _type = type;
            return this;
        }

        public ActionBindingBuilder WithKbmPath(string path)
        {
            _kbmPath = path;
            return this;
        }

        public ActionBindingBuilder WithMouseControl(MouseControl control) => WithKbmPath("<Mouse>/" + ControlName(control));

        public ActionBindingBuilder WithKeyboardControl(KeyboardControl control) => WithKbmPath("<Keyboard>/" + ControlName(control));

        /// <summary>The name shown in the rebinding menu; there is no menu here.</summary>
        public ActionBindingBuilder WithBindingName(string name) => this;

        public void Finish() => mapBuilder.Asset.Add(new InputAction(_id, _type, _kbmPath, KeyboardAndMouse));

        /// <summary>LeftButton is the control "leftButton".</summary>
        private static string ControlName(Enum control)
        {
            var name = control.ToString();
            return char.ToLowerInvariant(name[0]) + name[1..];
        }
    }
}
