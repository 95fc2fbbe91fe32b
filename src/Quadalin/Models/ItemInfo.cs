/*
 * Describes one item by its Item type, an optional file location, an optional icon, a display name
 * and a creation date, and raises change notifications when the editable values change. The main
 * constructor checks the type, resolves a relative file path against the current directory, and
 * takes the creation date from the file or directory on disk when one exists. GetObjectData and
 * the protected constructor carry the same five fields through serialization. GetValidationError
 * routes per-property checks for FilePath, IconPath and DisplayName. Equality is by reference.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Markup;
using System.Text;
using System.IO;

using Quadalin.Attributes;
using Quadalin.ControlLibrary;
using Quadalin.Common;

namespace Quadalin.Models
{
    // ItemInfo is not a final class in order to support serialization of derived classes
    [Author("John Doe", Version = 1.0)]
    [TypeConverter(typeof(Quadalin.Models.ItemInfoConverter))]
    [ValueSerializer(typeof(Quadalin.Models.ItemInfoValueSerializer))]
    [Serializable]
    public class ItemInfo : ObservableObject, ISerializable
    {
        /// <summary>
        /// Shared placeholder built by the private constructor, with a null ItemType and a
        /// CreationDate of DateTime.MinValue. Because equality is by reference, only this exact
        /// instance matches it.
        /// </summary>
        public static readonly ItemInfo Empty = new ItemInfo();

        public ItemInfo(Type itemType) : this(itemType, (Uri)null) { }

        /// <summary>
        /// A null path string becomes a null Uri. A non-null string may be relative and is resolved
        /// by the Uri overload.
        /// </summary>
        public ItemInfo(Type itemType, string filePath)
            : this(itemType, filePath != null ? new Uri(filePath, UriKind.RelativeOrAbsolute) : null)
        {
        }

        public ItemInfo(Type itemType, Uri filePath)
        {
            if (itemType == null)
            {
                throw new ArgumentNullException("itemType", "itemType is null");
            }

            // Accepts Item itself or any subclass of it. For example, typeof(string) throws here
            // before any field is set.
            if (itemType != typeof(Item) && (!itemType.IsSubclassOf(typeof(Item))))
            {
                throw new ArgumentException("The specified type must represent an Item type or derive from the Item type.", "itemType");
            }

            _type = itemType;

            // FilePath holds only absolute file URIs, so a relative path is taken from the
            // current directory.
            if (filePath != null && !filePath.IsAbsoluteUri)
            {
                filePath = new Uri(Path.GetFullPath(filePath.OriginalString), UriKind.Absolute);
            }

            // An absolute non-file URI, such as an http address, skips the disk lookups and gets
            // the current time. The FilePath setter at the end then throws for it.
            if (filePath != null && (filePath.IsAbsoluteUri && filePath.IsFile))
            {
                // The file check comes first and the directory check second, so a path naming a
                // folder still gets that folder's creation time.
                if (System.IO.File.Exists(filePath.LocalPath))
                {
                    CreationDate = new System.IO.FileInfo(filePath.LocalPath).CreationTime;
                }
                else if (System.IO.Directory.Exists(filePath.LocalPath))
                {
                    CreationDate = new System.IO.DirectoryInfo(filePath.LocalPath).CreationTime;
                }
                else
                {
                    CreationDate = DateTime.Now;
                }
            }
            else
            {
                // If the item is not hosted by a file of any kind or hosted by a file but it represents a file
                // that does not exist, set the creation time to now
                CreationDate = DateTime.Now;
            }

            FilePath = filePath;
        }

        /// <summary>
        /// Reads the five keys written by GetObjectData. CreationDate comes from the stream rather
        /// than from the disk, and no change events fire because the fields are set directly.
        /// </summary>
        protected ItemInfo(SerializationInfo info, StreamingContext context)
        {
            _type = (Type)info.GetValue("Type", typeof(Type));
            _filePath = (Uri)info.GetValue("FilePath", typeof(Uri));
            _iconPath = (Uri)info.GetValue("IconPath", typeof(Uri));
            _name = info.GetString("Name");
            _date = info.GetDateTime("Date");
        }

        /// <summary>
        /// This constructor is meant to be used only by the public static read-only field Empty
        /// </summary>
        private ItemInfo()
        {
            _type = null;
            // Only CreationDate is set through its property. The path and name fields keep their
            // default null values.
            CreationDate = DateTime.MinValue;
        }


        public sealed override bool Equals(object obj)
        {
            // The operands are typed as object, so this is a reference comparison. Two items with
            // identical fields are still unequal.
            return (this == obj);
        }

        public sealed override int GetHashCode()
        {
            // Sealed together with Equals so that derived types cannot replace the identity-based
            // equality.
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // A missing path prints as an empty quoted string. An absolute icon prints as a local
            // path, and a relative one prints as written.
            string filePath = (_filePath != null) ? _filePath.LocalPath : "";

            string iconPath = "";
            if (_iconPath != null)
            {
                iconPath = _iconPath.IsAbsoluteUri ? _iconPath.LocalPath : _iconPath.ToString();
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("[Type = ").Append(ItemType).Append(", ");
            sb.Append("FilePath = \"").Append(filePath).Append("\", ");
            sb.Append("IconPath = \"").Append(iconPath).Append("\", ");
            sb.Append("DisplayName = \"").Append(DisplayName).Append("\", ");
            sb.Append("CreationDate = ").Append(CreationDate).Append("]");

            return sb.ToString();
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names must match the protected constructor. Overrides such as CategoryInfo
            // call this first and then append their own keys.
            info.AddValue("Type", _type);
            info.AddValue("FilePath", _filePath);
            info.AddValue("IconPath", _iconPath);
            info.AddValue("Name", _name);
            info.AddValue("Date", _date);
        }


        private void ValidateFilePathProperty(out string errorMsg)
        {
            // A null file path counts as valid. A set path must name an existing file or directory
            // at the moment of the check, not only at construction.
            if (FilePath == null)
            {
                errorMsg = null;
            }
            else if (System.IO.File.Exists(FilePath.LocalPath) || System.IO.Directory.Exists(FilePath.LocalPath))
            {
                errorMsg = null;
            }
            else
            {
                errorMsg = "'" + FilePath + "'\nThe specified file path does not exist.";
            }
        }

        private void ValidateIconPathProperty(out string errorMsg)
        {
            // Relative icons and absolute non-file URIs are not looked up on disk. Only an
            // absolute file URI is checked, and only with File.Exists, so a folder path reports an
            // error.
            if (IconPath == null || !IconPath.IsAbsoluteUri)
            {
                errorMsg = null;
            }
            else if (IconPath.IsFile && !System.IO.File.Exists(IconPath.LocalPath))
            {
                errorMsg = "'" + IconPath + "'\nThe specified icon path does not exist.";
            }
            else
            {
                errorMsg = null;
            }
        }

        private void ValidateDisplayNameProperty(out string errorMsg)
        {
            // Checked before the character test, so a null or blank name always gets the
            // whitespace message.
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                errorMsg = "A file name must contain at least one non-whitespace character.";
            }
            else if (DisplayName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                errorMsg = "A file name can't contain any of the following characters:\n\t\\ / : * ? \" < > |";
            }
            else
            {
                errorMsg = null;
            }
        }


        #region [Properties]

        [Bindable(false)]
        public Type ItemType { get { return _type; } }


        [Bindable(true, BindingDirection.TwoWay)]
        public Uri FilePath
        {
            get { return _filePath; }
            set
            {
                // Uri overloads != to compare by value, so assigning an equal URI raises no change
                // event.
                if (value != _filePath)
                {
                    // Null clears the path. Any other value must be an absolute file URI, so a
                    // relative Uri assigned here throws instead of being resolved as the
                    // constructor does.
                    if (value != null && (!value.IsAbsoluteUri || !value.IsFile))
                    {
                        throw new ArgumentException("The specified FilePath is not a valid file URI.");
                    }

                    _filePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        [Bindable(true, BindingDirection.TwoWay)]
        public Uri IconPath
        {
            get { return _iconPath; }
            set
            {
                if (value != _iconPath)
                {
                    // No form check is made here; an invalid icon only shows up later through
                    // validation.
                    _iconPath = value;
                    OnPropertyChanged("IconPath");
                }
            }
        }

        [Bindable(true, BindingDirection.TwoWay)]
        public string DisplayName
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }


        [Bindable(true, BindingDirection.TwoWay)]
        public DateTime CreationDate
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged("CreationDate");
                }
            }
        }

        #endregion

        protected override string GetValidationError(string propertyName)
        {
            string error = base.GetValidationError(propertyName);

            // For the three names listed, the local check overwrites the base result. Any other
            // property name keeps what the base class returned.
            switch (propertyName)
            {
                case "FilePath":
                    ValidateFilePathProperty(out error);
                    break;

                case "IconPath":
                    ValidateIconPathProperty(out error);
                    break;

                case "DisplayName":
                    ValidateDisplayNameProperty(out error);
                    break;
            }

            return error;
        }

        #region Data

        /// <summary>
        /// Fixed at construction or deserialization. The other fields back the notifying properties
        /// and are also read and written directly by the serialization members.
        /// </summary>
        readonly Type _type;
        Uri _filePath;
        Uri _iconPath;
        DateTime _date;
        string _name;
        #endregion
    }
}
