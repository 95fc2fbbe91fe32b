/*
 * Gives XAML markup the same Base64 form of a binary-serialized ItemInfo as the type converter, so
 * an item can be written to an attribute value and read back.
 */
using System;
using System.IO;
using System.Windows.Markup;
using System.Runtime.Serialization.Formatters.Binary;

using Quadalin.Attributes;

namespace Quadalin.Models
{
    [Author("John Doe", Version = 1.0)]
    internal sealed class ItemInfoValueSerializer : ValueSerializer
    {
        public ItemInfoValueSerializer()
        {
        }


        public override bool CanConvertToString(object value, IValueSerializerContext context)
        {
            if (value is ItemInfo)
            {
                return true;
            }
            else
            {
                return base.CanConvertToString(value, context);
            }
        }

        public override string ConvertToString(object value, IValueSerializerContext context)
        {
            ItemInfo ii = value as ItemInfo;
            if (ii != null)
            {
                byte[] buff;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, ii);
                    buff = ms.ToArray();
                }

                // The bytes are copied out inside the using block, so the stream can be disposed
                // before the Base64 text is built.
                return Convert.ToBase64String(buff);
            }
            else
            {
                return base.ConvertToString(value, context);
            }
        }


        public override bool CanConvertFromString(string value, IValueSerializerContext context)
        {
            // Every string is accepted up front. An invalid one is only caught in
            // ConvertFromString, which then returns null.
            return true;
        }

        public override object ConvertFromString(string value, IValueSerializerContext context)
        {
            byte[] buff;
            try
            {
                // A FormatException from bad Base64 becomes a null result. Deserializer errors are
                // not caught.
                buff = Convert.FromBase64String(value);
            }
            catch(FormatException)
            {
                return null;
            }

            ItemInfo ii;

            using (MemoryStream ms = new MemoryStream(buff))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // Bytes that deserialize to something other than an ItemInfo also give null.
                ii = bf.Deserialize(ms) as ItemInfo;
            }
            return ii;
        }
    }
}
