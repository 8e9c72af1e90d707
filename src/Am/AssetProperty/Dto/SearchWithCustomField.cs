using System.Collections.Generic;
using AmManager.Shared;

namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// Asset search that also requires a custom field of the given kind.
    /// </summary>
    public class SearchWithCustomField : SearchAssetProperty
    {
        public int? BaseType { get; set; }

        public DataType? DataType { get; set; }

        /// <summary>
        /// Any one of these list values (an asset matching several counts once each).
        /// </summary>
        public List<BaseDataFilter> BaseDataFilters
        {
            get { return _baseDataFilters; }
            set { _baseDataFilters = value ?? new List<BaseDataFilter>(); }
        }
        private List<BaseDataFilter> _baseDataFilters = new List<BaseDataFilter>();
    }
}
