/*
 * Models the supported controller kinds as a closed set of instances, each pairing an enum value
 * with a display name and a model reference. The private constructor limits the set to these four.
 */
using JaldeMex.Omega.Common.Toolkit.Extension;

namespace JaldeMex.Omega.Services.Controllers
{
    public sealed class ControllerReference
    {
        public static readonly ControllerReference Homelynk = new ControllerReference(EnumControllerType.Homelynk, "Wiser for KNX / homeLYnk", "LSS100100");
        public static readonly ControllerReference Spacelynk = new ControllerReference(EnumControllerType.Spacelynk, "spaceLYnk", "LSS100200");
        public static readonly ControllerReference Fellerlynk = new ControllerReference(EnumControllerType.Fellerlynk, "ixlavikLYnk", "36170-00.REG");
        /// <summary>
        /// None has an empty model reference.
        /// </summary>
        public static readonly ControllerReference None = new ControllerReference(EnumControllerType.None, "none", string.Empty);

        private readonly string _name;
        private readonly EnumControllerType _type;
        private readonly string _model;

        private ControllerReference(EnumControllerType type, string name, string model)
        {
            _type = type;
            _name = name;
            _model = model;
        }

        /// <summary>
        /// Returns the display name, not the model.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        public EnumControllerType ToEnum()
        {
            return _type;
        }

        public string ToModel()
        {
            return _model;
        }

        /// <summary>
        /// Matches a name against the stored display name for the given type. Homelynk goes through
        /// ContainsIgnoreCase, while spaceLYnk and ixlavikLYnk need exact, case-sensitive equality.
        /// None, or any type paired with another type's name, gives false.
        /// </summary>
        public static bool IsTypeMatchingName(EnumControllerType type, string name)
        {
            if (type == EnumControllerType.Homelynk && Homelynk._name.ContainsIgnoreCase(name))
            {
                return true;
            }
            if (type == EnumControllerType.Spacelynk && name == Spacelynk._name)
            {
                return true;
            }
            if (type == EnumControllerType.Fellerlynk && name == Fellerlynk._name)
            {
                return true;
            }
            return false;
        }
    }
}
