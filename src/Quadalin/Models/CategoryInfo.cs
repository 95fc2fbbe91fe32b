/*
 * Describes a category as an ItemInfo fixed to the Category item type, with a random identifier
 * and an observable list of child ItemInfo entries. The identifier and list are written and read
 * through the ISerializable hooks alongside the base fields. The validation hook reports an error
 * for CategoryItems whenever any child reports itself invalid.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

using Quadalin.Attributes;
using Quadalin.ControlLibrary;

namespace Quadalin.Models
{
    [Author("John Doe", Version = 1.0)]
    [TypeConverter(typeof(Quadalin.Models.ItemInfoConverter))]
    [ValueSerializer(typeof(Quadalin.Models.ItemInfoValueSerializer))]
    [Serializable]
    public sealed class CategoryInfo : ItemInfo
    {
        private readonly Guid _id;
        private ObservableCollection<ItemInfo> _items;


        public CategoryInfo() : this(null) { }


        public CategoryInfo(string iconPath)
            : base(typeof(Category))
        {
            // A relative icon path stays relative. Only FilePath is resolved to an absolute path
            // by the base class, and here it is left null.
            IconPath = iconPath != null ? new Uri(iconPath, UriKind.RelativeOrAbsolute) : null;
            // Repeats until NewGuid gives a non-empty value, so a constructed category never has
            // Guid.Empty as its CategoryGuid.
            do
            {
                _id = Guid.NewGuid();
            }
            while (_id == Guid.Empty);

            _items = new ObservableCollection<ItemInfo>();
        }

        /// <summary>
        /// Deserialization constructor. The keys "Guid" and "Items" must match those written in
        /// GetObjectData, and the base fields are read first by the base constructor.
        /// </summary>
        private CategoryInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            _id = (Guid)info.GetValue("Guid", typeof(Guid));
            _items = (ObservableCollection<ItemInfo>)info.GetValue("Items", typeof(ObservableCollection<ItemInfo>));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The base writes its five fields first, so a stream holds those keys plus the two
            // added here.
            base.GetObjectData(info, context);
            info.AddValue("Guid", _id, typeof(Guid));
            info.AddValue("Items", _items, typeof(ObservableCollection<ItemInfo>));
        }


        private void ValidateCategoryItemsProperty(out string errorMsg)
        {
            if (_items.Any(iinfo => !iinfo.IsValid))
            {
                errorMsg = "Some of the category items contain invalid data";
            }
            else
            {
                errorMsg = null;
            }
        }


        public Guid CategoryGuid
        {
            get { return _id; }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public ObservableCollection<ItemInfo> CategoryItems
        {
            get { return _items; }
        }

        protected override string GetValidationError(string propertyName)
        {
            string error = base.GetValidationError(propertyName);

            // For CategoryItems the child check replaces whatever error the base class returned.
            // Other property names keep the base result.
            if (propertyName.Equals("CategoryItems"))
            {
                ValidateCategoryItemsProperty(out error);
            }

            return error;
        }
    }
}
