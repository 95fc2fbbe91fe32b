/*
 * Converts ItemInfo objects to and from strings for the type-descriptor system by
 * binary-serializing the object and encoding the bytes as Base64. Outgoing, only
 * ItemInfo-to-string conversion is handled here. Incoming, any string is decoded and deserialized,
 * and every other conversion falls to the base TypeConverter.
 */
using System;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;

using Quadalin.Attributes;

namespace Quadalin.Models
{
    [Author("John Doe", Version = 1.0)]
    internal sealed class ItemInfoConverter : TypeConverter
    {
        public ItemInfoConverter()
        {
        }


        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if(destinationType == typeof(string))
            {
                return true;
            }
            else
            {
                return base.CanConvertTo(context, destinationType);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            ItemInfo iinfo = value as ItemInfo;
            // A value that is not an ItemInfo, or a target type other than string, is passed to
            // the base converter.
            if(iinfo != null && destinationType == typeof(string))
            {
                string serializedString;

                using(MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // Serialization goes through the object's GetObjectData, so a derived type
                    // such as CategoryInfo carries its extra fields into the string.
                    bf.Serialize(ms, iinfo);
                    serializedString = Convert.ToBase64String(ms.ToArray());
                }
                return serializedString;
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if(sourceType == typeof(string))
            {
                return true;
            }
            else
            {
                return base.CanConvertFrom(context, sourceType);
            }
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string strVal = value as string;
            if (strVal != null)
            {
                byte[] buff;
                try
                {
                    // Text that is not valid Base64 yields null instead of an exception. Errors
                    // raised by the deserializer below are not caught here.
                    buff = Convert.FromBase64String(strVal);
                }
                catch(FormatException)
                {
                    return null;
                }

                ItemInfo iinfo;
                using (MemoryStream ms = new MemoryStream(buff))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // A stream that holds some other type deserializes but gives null through the
                    // as cast.
                    iinfo = bf.Deserialize(ms) as ItemInfo;
                }
                return iinfo;
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }
    }
}
