using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Metadata that describes a SYDAVAN object.
    /// </summary>
    [Serializable]
    public class ObjectMetadata
    {
        /// <summary>
        /// Holds the indexing information to use when the object data is put into the Scale-Out State Service.
        /// </summary>
        IndexCollection _indexCollection;

        // Internal constructor to build a new ObjectMetadata from a byte array serialization of a Sossobj_metadata
        // struct. Used to create metadata after a Read where an index spec exists.  Case where serializedMetadata
        // is null or empty is allowed so Reads will not have to allocate a byte[] or deal with nulls.
        internal ObjectMetadata(byte[] serializedMetadata)
        {
            // Null or empty input leaves _indexCollection null; the IndexCollection getter creates
            // an empty one on first access.
            if ((serializedMetadata != null) && (serializedMetadata.Length > 0))
            {
                // Valid lengths are NativeSize plus a whole number of SydavanObjKey entries. For
                // example, with NativeSize 100 and key size 32, lengths 100, 132 and 164 pass, and
                // 150 throws.
                if (serializedMetadata.Length < SydavanObjMetadata.NativeSize)
                {
                    throw new InvalidOperationException(DAStringResources.ASSERT_UnexpectedMetadataLength);
                }
                if ((serializedMetadata.Length > SydavanObjMetadata.NativeSize) &&
                    ((serializedMetadata.Length - SydavanObjMetadata.NativeSize) % SydavanObjKey.NativeSize) != 0)
                {
                    throw new InvalidOperationException(DAStringResources.ASSERT_UnexpectedMetadataLength);
                }

                SydavanObjMetadata sydavanMetadata = new SydavanObjMetadata(serializedMetadata);
                _indexCollection = new IndexCollection(sydavanMetadata.index_spec);
            }
        }

        /// <summary>
        /// Copies ObjectMetadata to a SimpleData-layer SydavanObjMetadata struct.
        /// </summary>
        /// <param name="sydavanMetadata">
        /// A reference to the destination metadata structure.
        /// </param>
        internal virtual void CopyTo(SydavanObjMetadata sydavanMetadata)
        {
            // Goes through the property, so an empty IndexCollection is created first if none was
            // set.
            IndexCollection.CopyTo(sydavanMetadata.index_spec);
        }

        // "Protected" constructor so that derived classes that are "serializable" can call us to construct a
        // serializable ObjectMetadata-derived object. If you use this from within an object already derived from
        // ObjectMetadata, all new properties you add need to be in the "copy constructor".  Note that this copy
        // constructor shallow copies all properties and causes subsequent changes via one instance to be reflected in
        // the other instance.
        protected ObjectMetadata(ObjectMetadata copyFrom)
        {
            // Shares the same IndexCollection instance with copyFrom; neither object gets its own
            // copy.
            _indexCollection = copyFrom._indexCollection;
        }

        /// <summary>
        /// Constructs a SimpleData-layer ObjectMetadata instance.
        /// </summary>
        public ObjectMetadata()
        {
            _indexCollection = null;
        }

        /// <summary>
        /// Property for IndexCollection.
        /// </summary>
        public IndexCollection IndexCollection
        {
            get
            {
                if (_indexCollection == null)
                    _indexCollection = new IndexCollection();

                return _indexCollection;
            }
        }
    }
}
