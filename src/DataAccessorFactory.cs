using System;
using System.Collections;
using System.Reflection;
using System.Configuration;

namespace Sydavan.Client
{
	/// <summary>
	/// A factory that instantiates DataAccessor-derived instances based on
	/// type indices. Type indices are managed per usage of StorageLib.
	/// For example, the DataAccessor-derived class named "StorableObject" could
	/// be associated with a type index, say 6.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The constructor initializes all type indices
	/// below MaxUnreservedIndex that have not been reserved and are set to a 
	/// DataAccessor-derived type that itself has a constructor defined that can be
	/// called as:
	/// </para>
	/// <para>
	/// <blockquote>
	/// ObjectAccessor{TypeName}(StateServerKey key);
	/// </blockquote>
	/// </para>
	/// <para>
	/// where TypeName is the name of the ObjectAccessor-derived class.
	/// </para>
	/// <para>
	/// Currently this places a restriction on the constructor of the ObjectAccessor type
	/// used in 2.x bridge applications. In the future, an adapter will allow
	/// more flexibility.
	/// </para>
	/// <para>
	/// Type indices can be mapped to StorableObject types through the use of AppSettings:
	/// </para>
	/// <para>
	/// <blockquote>
	/// &lt;add key="sydavan_RegisteredDataAccessorSubtype_3" value="MyAssembly.MyStorableObject1, MyAssembly" /&gt;<br/>
	/// &lt;add key="sydavan_RegisteredDataAccessorSubtype_8" value="MyAssembly.MyStorableObject2, MyAssembly" /&gt;
	/// </blockquote>
	/// </para>
	/// <para>
	/// <b>Potential Issue</b>
	/// </para>
	/// <para>
	/// We need to check that DataAccessor-derived classes that have constructors
	/// meeting the provisions above and are not specifically associated with a
	/// type index don't try to use the respective type indices. This is impossible
	/// at the time this comment was written due to the fact that sydavan_client.dll
	/// does not know about the storage object library.
	/// </para>
	/// </remarks>
	public class DataAccessorFactory
	{
		// Delegate type used in array
		internal delegate DataAccessor DataAccessorFactoryMethod(StateServerKey key);

		// Private helper class instantiated only to initialize factory methods
		private class DataAccessorFactoryHelper
		{
			// Private fields
			private ConstructorInfo _constructorInfo;

			// Constructor
			public DataAccessorFactoryHelper(ConstructorInfo ci)
			{
				// The constructor is taken from GetConstructor with a single StateServerKey
				// parameter, so CreateDataAccessor can always pass exactly one argument.
				_constructorInfo = ci;
			}

			// Factory method
			public DataAccessor CreateDataAccessor(StateServerKey key)
			{
				// Create instance and return
				return (DataAccessor)_constructorInfo.Invoke(
					BindingFlags.Instance | BindingFlags.Public | 
					BindingFlags.NonPublic | BindingFlags.CreateInstance,
					null,new object[]{key},null);
			}
		}

		// Highest type index that client code can control. Never set this below 250 as 
		// it may break 2.x clients.
		internal const int MaxUnreservedIndex = 250;
		// Reserved value to be used by the named cache objects
		internal const int NamedCacheReservedIndex = 255;

		// Private fields
		private readonly Hashtable _typeToTypeIndex;

		/// <summary>
		/// Indexed by type number 0 to 255; index 0 and unmapped indices stay null, and 255 is
		/// filled only by RegisterReservedAccessor.
		/// </summary>
		private readonly DataAccessorFactoryMethod[] _typeIndexToFactoryMethod;

		// Constructor
		protected internal DataAccessorFactory()
		{
			// Initialize data structures
			_typeToTypeIndex = new Hashtable();
			// 256 slots so any byte-sized type index, including NamedCacheReservedIndex 255, can
			// be used as a direct index.
			_typeIndexToFactoryMethod = new DataAccessorFactoryMethod[256];

			// Initialize all available indices
			for (int typeIndex = 1; typeIndex <= DataAccessorFactory.MaxUnreservedIndex; ++typeIndex)
			{
				// Default choice is null
				_typeIndexToFactoryMethod[typeIndex] = null;
				// Look up a type for the type index
				try
				{
					// Config lookup and type loading can throw; any exception leaves this index
					// unmapped and the loop moves on.
					Type type = GetTypeFor(typeIndex);
					// See if we found something
					if (type != null)
					{
						// Check if it derives from DataAccessor
						if (typeof(DataAccessor).IsAssignableFrom(type))
						{
							// Check if it has the right constructor
							ConstructorInfo ci = type.GetConstructor(
								BindingFlags.Instance | 
								BindingFlags.Public | 
								BindingFlags.NonPublic | 
								BindingFlags.CreateInstance,
								null,
								new Type[] { typeof(StateServerKey) },
								null);

							// Check if the constructor was found
							if (ci != null)
							{
								// Register type
								_typeToTypeIndex.Add(type,typeIndex);
								// Create method through this clean bridge
								_typeIndexToFactoryMethod[typeIndex] = 
									new DataAccessorFactoryMethod(
									new DataAccessorFactoryHelper(ci).CreateDataAccessor);
							}
						}
					}
				}
				catch (Exception) {}
			}
		}

		// Sets a reserved index to making sure no user code will use it
		internal void RegisterReservedAccessor(Type type,DataAccessorFactoryMethod factoryMethod,int reservedIndex)
		{
			// Lock data structures
			lock (_typeToTypeIndex.SyncRoot)
			{
				// Check if the index is reserved
				if (reservedIndex != NamedCacheReservedIndex)
				{
					// Only the named-cache index is accepted, so user-mapped indices 1 to 250
					// cannot be overwritten.
					throw new ArgumentOutOfRangeException("reservedIndex",reservedIndex,DAStringResources.ERR_IndexNotInReservedRange);
				}

				// Register
				_typeToTypeIndex[type] = reservedIndex;
				// Overwrites any earlier registration for this index and type instead of failing.
				_typeIndexToFactoryMethod[reservedIndex] = factoryMethod;
			}
		}

		// Create a DataAccessor object and populate it with a given key
		protected internal virtual DataAccessor CreateDataAccessor(int typeIndex,ref StateServerKey key)
		{
			// Find out if we have a constructor
			DataAccessorFactoryMethod factoryMethod = _typeIndexToFactoryMethod[typeIndex];

			// Check if the factory method was found
			if (factoryMethod == null)
			{
				// Unmapped indices give null rather than an exception, so callers must check the
				// result.
				return null;
			}

			// Finally, create
			return factoryMethod(key);
		}

		// Get the type index for a specified type
		protected internal virtual int GetTypeIndexFor(Type type)
		{
			// Try to get the value from hashtable
			object index = _typeToTypeIndex[type];
			if (index == null)
			{
				// Zero is never a configured index, since the constructor loop starts at 1, so it
				// marks an unregistered type.
				return 0;
			}
			else
			{
				return (int)index;
			}
		}

		protected virtual Type GetTypeFor(int typeIndex)
		{
			string key = "sydavan_RegisteredDataAccessorSubtype_" + typeIndex.ToString();
			// For type index 3 the key is sydavan_RegisteredDataAccessorSubtype_3.
			string name = ConfigurationManager.AppSettings[key];
			if (name != null)
			{
				// Passing false makes an unresolvable name return null instead of throwing.
				return Type.GetType(name,false);
			}
			return null;
		}
	}

}
