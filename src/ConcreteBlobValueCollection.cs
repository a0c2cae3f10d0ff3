/*
 * Builds blob value collections from a TypedIndexCollection and records per-slot attribute
 * information into the @params header. The shared base stores the source collection and sets the
 * header's size and count before the derived constructor calls Add, so the ProcessFlags and
 * FinalizeCollection overrides can read slot attributes through SourceCollection. One subclass
 * records hashed property slots and pads the unused entries; the other records which slots hold a
 * query expression and a hash filter.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Sydavan.Client
{
    class DerivedBlobValueCollectionBase : BlobValueCollection
    {
        protected TypedIndexCollection SourceCollection { get; private set; }

        protected DerivedBlobValueCollectionBase(SydavanIndexList parentList, TypedIndexCollection indexCollection)
            : base(parentList, indexCollection.Count)
        {
            Init(indexCollection);
        }

        protected DerivedBlobValueCollectionBase(TypedIndexCollection indexCollection) 
            : base(indexCollection)
        {
            Init(indexCollection);
        }

        void Init(TypedIndexCollection indexCollection)
        {
            this.SourceCollection = indexCollection;
            this.reserved = 0;
            this.block_size = indexCollection.GetListSize();
            // The count is cast to ushort, so a value above 65535 wraps, e.g. 65536 becomes 0.
            this.value_count = (ushort)indexCollection.Count;
        }
    }

    sealed class PropertySpecBlobValueCollection : DerivedBlobValueCollectionBase
    {
        public PropertySpecBlobValueCollection(TypedIndexCollection indexCollection) : base(indexCollection)
        {
            this.Add(indexCollection);
        }

        protected override void ProcessFlags(CollectionBuilderContext context, BlobValue blobValue)
        {
            if ((SourceCollection.GetAttributes(context.slotNumber) & IndexValueAttributes.IsHashed) != 0)
            {
                blobValue.flags |= BlobValue.IS_HASHED;
                // Hashed slot numbers are stored in arrival order, and the context counter
                // advances for each one.
                @params.prop_spec_params.hashed_property_slots[context.hashedIndexCount++] = (ushort)context.slotNumber;
            }
        }

        protected override void FinalizeCollection(CollectionBuilderContext context)
        {
            // i and the context counter rise together, filling every unused entry with 0xffff:
            // with 2 hashed slots, entries 2 up to PROP_SPEC_MAX_HASHED_INDICES-1 are filled.
            for (int i = context.hashedIndexCount; i < BlobValue.PROP_SPEC_MAX_HASHED_INDICES; i++)
            {
                @params.prop_spec_params.hashed_property_slots[context.hashedIndexCount++] = 0xffff;
            }
        }
    }

    sealed class QuerySpecBlobValueCollection : DerivedBlobValueCollectionBase
    {
        public QuerySpecBlobValueCollection(SydavanIndexList parentList, TypedIndexCollection indexCollection)
            : base(parentList, indexCollection)
        {
            Init();
            this.Add(indexCollection);
        }

        /// <summary>
        /// 0xffff remains in any field for which no slot carries the matching attribute.
        /// </summary>
        void Init()
        {
            this.@params.query_spec_params.hashtable_filter = 0xffff;
            this.@params.query_spec_params.expression_query = 0xffff;
            this.@params.query_spec_params.merge_operations = 0xffff;
        }

        protected override void ProcessFlags(CollectionBuilderContext context, BlobValue blobValue)
        {
            IndexValueAttributes attr = SourceCollection.GetAttributes(context.slotNumber);

            // When several slots carry an attribute, the last one processed wins.
            if ((attr & IndexValueAttributes.IsQueryExpression) != 0)
            @params.query_spec_params.expression_query = (ushort)context.slotNumber;
            if ((attr & IndexValueAttributes.IsHashFilter) != 0)
                @params.query_spec_params.hashtable_filter = (ushort)context.slotNumber;
        }
    }
}
