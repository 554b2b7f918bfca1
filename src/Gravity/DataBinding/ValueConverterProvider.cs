using System;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Hands out the value converters that views name. Every name gives the converter that turns a
    /// sprite name into the sprite loaded from Resources.
    /// </summary>
    public class ValueConverterProvider
    {
        private static ValueConverterProvider instance = new ValueConverterProvider();

        public static ValueConverterProvider Instance
        {
            get { return instance; }
        }

        private IValueConverter spriteConverter = new SpriteConverter();

        public IValueConverter GetValueConverter(string name)
        {
            return spriteConverter;
        }

        private class SpriteConverter : IValueConverter
        {
            public object Convert(object value, Type targetType)
            {
                return value == null ? null : Resources.Load<Sprite>(value.ToString());
            }

            public object ConvertBack(object value, Type targetType)
            {
                var sprite = value as Sprite;
                return sprite == null ? null : sprite.name;
            }
        }
    }
}
