/*
 * Wraps one entry of a colour space list: either a real PrivoTecColorSpace or a placeholder row
 * chosen by the type enum. The placeholders are a separator, a profile chooser and a system
 * profile chooser. Name supplies each entry's display text, and Equals lets placeholder rows match
 * on their type alone.
 */
using System;
using PrivoTec;
using AlroVik;
using GalsaLio.Properties;

namespace AlroVik.Windows
{
    public class ColorSpaceItemWrapper
    {
        public enum ColorSpaceItemWrapperType { kTypeColorSpace, kTypeSeparator, kTypeChooser, kTypeChooserSpool };

        private ColorSpaceItemWrapperType _type;

        private PrivoTecColorSpace _cs;
		public ColorSpaceItemWrapper(PrivoTecColorSpace cs, ColorSpaceItemWrapperType type)
		{
            _cs     = cs;
            _type   = type;
		}

        public string Name
        {
            get
            {
                // Only this case reads _cs, so a colour-space entry needs a non-null space, while
                // placeholders may pass null.
                if (_type == ColorSpaceItemWrapperType.kTypeColorSpace)
                    return _cs.Description;
                
                if (_type == ColorSpaceItemWrapperType.kTypeSeparator)
                    return "--";

                if (_type == ColorSpaceItemWrapperType.kTypeChooser)
                    return  Resources.Select_Profile;

                if (_type == ColorSpaceItemWrapperType.kTypeChooserSpool)
                    return Resources.Select_System_Profile;

                return "";
            }
        }

        /// <summary>
        /// Two colour-space entries are equal when their spaces are. Any other pair is equal when
        /// the types match, so all separators equal each other, but a separator never equals a
        /// chooser.
        /// </summary>
        public override bool Equals(Object obj)
        {
            ColorSpaceItemWrapper colorSpaceObj = obj as ColorSpaceItemWrapper;

            if (colorSpaceObj == null)
            {
                return false;
            }
            else if (_type == ColorSpaceItemWrapperType.kTypeColorSpace && colorSpaceObj._type == ColorSpaceItemWrapperType.kTypeColorSpace)
            {
                return colorSpaceObj._cs.Equals(_cs);
            }
            else if (_type == colorSpaceObj._type)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public ColorSpaceItemWrapperType Type
        {
            get
            {
                return _type;
            }
        }

        public bool IsSeparator
        {
            get
            {
                return Type == ColorSpaceItemWrapperType.kTypeSeparator;
            }
        }
        public PrivoTecColorSpace ColorSpace
        {
            get
            {
                return _cs;
            }
        }
	}
}
