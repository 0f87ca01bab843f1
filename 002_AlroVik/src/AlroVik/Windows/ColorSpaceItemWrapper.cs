/*
 * Wraps one row of a color-space list, which is either a real color space or a placeholder: a
 * separator, a profile chooser or a system profile chooser. Name gives the text shown for the row,
 * and Equals lets list lookups match rows by color space or, for placeholders, by kind.
 */
using System;
using PrivoTec;
using GalsaLio.Properties;

namespace AlroVik.Windows
{
    // pseudo class to help populate our UI (e.g., color space, separator, chooser)
    public class ColorSpaceItemWrapper
    {
        private PrivoTecColorSpace _cs;
        private ColorSpaceItemWrapperType _type;

        public ColorSpaceItemWrapper(PrivoTecColorSpace cs, ColorSpaceItemWrapperType type)
        {
            _cs = cs;
            _type = type;
        }

        public string Name
        {
            get
            {
                // Only color-space rows use the wrapped color space; the others show fixed text,
                // and an unknown type shows an empty string.
                if (this._type == ColorSpaceItemWrapperType.kTypeColorSpace)
                    return _cs.Description;

                if (this._type == ColorSpaceItemWrapperType.kTypeSeparator)
                    return "--";

                if (this._type == ColorSpaceItemWrapperType.kTypeChooser)
                    return Resources.Select_Profile;

                if(this._type == ColorSpaceItemWrapperType.kTypeChooserSpool)
                    return Resources.Select_System_Profile;
                
                return "";
            }
        }

        public override bool Equals(object obj)
        {
            ColorSpaceItemWrapper other = obj as ColorSpaceItemWrapper;
            if (other == null)
                return false;

            // Two color-space rows are equal when their color spaces are equal; any two
            // placeholders of the same type are equal whatever color space they hold.
            if (_type == ColorSpaceItemWrapperType.kTypeColorSpace && other._type == ColorSpaceItemWrapperType.kTypeColorSpace)
                return other.ColorSpace.Equals(_cs);

            if (_type == other._type)
                return true;

            return false;
        }

        public enum ColorSpaceItemWrapperType
        {
            kTypeColorSpace = 0,
            kTypeSeparator = 1,
            kTypeChooser = 2,
            /// <summary>
            /// Takes the next value, 3.
            /// </summary>
            kTypeChooserSpool,
        }

        public ColorSpaceItemWrapperType Type
        {
            get
            {
                return this._type;
            }
        }        

        public bool IsSeparator
        {
            get
            {
                return this.Type == ColorSpaceItemWrapperType.kTypeSeparator;
            }
        }

        public PrivoTecColorSpace ColorSpace
        {
            get
            {
                return this._cs;
            }
        }
    }
}
