namespace Sydavan.Client
{
    using System;

    /// <summary>
    /// Container for options related to performing a put in the Scale-Out State Service.
    /// </summary>
    public class PutParams
    {
        private PutOptions _putOptions;
        private CreateInfo _createInfo;
        private ObjectMetadata _objectMetadata;
        private IndexCollection _propertyCollection = null;
        private int _objectVersion;

        /// <remarks>
        /// Setting a plain IndexCollection (rather than a derived type) throws NotSupportedException, since it
        /// requires the LINQ subsystem.
        /// </remarks>
        internal IndexCollection PropertyCollection
        {
            get
            {
                return _propertyCollection;
            }
            set
            {
                // An exact type check: subclasses of IndexCollection are accepted, while the plain
                // base type and null are handled separately.
                if ((value != null) && (value.GetType() == typeof(IndexCollection)))
                {
                    throw new NotSupportedException(DAStringResources.ERR_LinqSubsystemRequired);
                }
                _propertyCollection = value;
            }
        }

        internal int ObjectVersion
        {
            get
            {
                return _objectVersion;
            }
            set
            {
                _objectVersion = value;
            }
        }

        /// <summary>
        /// Options to control the behavior of Put.
        /// </summary>
        public PutOptions PutOptions
        {
            get
            {
                return _putOptions;
            }

            set
            {
                _putOptions = value;
            }
        }

        /// <summary>
        /// For creates performed by Put(), additional values related to how the new data object is handled.
        /// </summary>
        public CreateInfo CreateInfo
        {
            get
            {
                return _createInfo;
            }
            set
            {
                _createInfo = value;
            }
        }

        /// <summary>
        /// Metadata to associate with new data object value on server.
        /// </summary>
        public ObjectMetadata ObjectMetadata
        {
            get
            {
                return _objectMetadata;
            }
            set
            {
                _objectMetadata = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the PutParams class.
        /// </summary>
        public PutParams()
        { }
    }
}
