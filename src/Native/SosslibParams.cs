using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Sydavan.Client
{
    /// <summary>
    /// Create parameters of an object: timeout, preemption, replication and parents.
    /// </summary>
    internal class SosslibObjParams
    {
        internal uint timeout;
        internal bool allow_lru;
        internal bool allow_repl;
        internal byte absolute_timeout;
        internal ushort num_parents;
        internal IArrayAccessor<SydavanObjKey> parent_list = new ArrayAccessor<SydavanObjKey>(new SydavanObjKey[NativeLayout.InlineParents]);
    }

    /// <summary>
    /// The extended create parameters (params_ver 2), adding the backing-store, coherency and
    /// remote-access settings.
    /// </summary>
    internal sealed class SosslibObjParamsExt : SosslibObjParams, IDisposable
    {
        internal byte params_ver;
        internal byte backstore_mode;
        internal uint backstore_timeout;
        internal byte coherency_policy;
        internal uint coherency_timeout;
        internal bool allow_remote;

        internal SosslibObjParamsExt()
        {
        }

        internal SosslibObjParams AsSosslibObjParams
        {
            get { return this; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Descriptor of one extended-data segment.
    /// </summary>
    internal sealed class SosslibExtdataDescr
    {
    }

    /// <summary>
    /// What a put sends besides the object: its bytes, and optionally the key string and the
    /// property spec of the object.
    /// </summary>
    internal sealed class ExtendedData : IDisposable
    {
        internal byte[] Data;
        internal string KeyString;
        internal byte[] PropertySpec;

        internal ExtendedData(byte[] bytes, int offset, int count)
        {
            Data = new byte[count];
            if (count > 0)
                Array.Copy(bytes, offset, Data, 0, count);
        }

        internal void Add(string keyString)
        {
            KeyString = keyString;
        }

        internal void Add(BlobValueCollection blobValues)
        {
            PropertySpec = blobValues.GetBytes();
        }

        internal bool UsesExtData
        {
            get { return KeyString != null || PropertySpec != null; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The block handed to the invoke callback for a method invocation or a merge.
    /// </summary>
    internal sealed class SosslibInvokeParams
    {
        internal uint app_id;
        internal uint context;
        internal int merge_request;
        internal int num_keys;
        internal ulong invoke_op;
        internal ulong merge_op;
        internal uint invoke_timeout;
        internal uint verno_supplied;
        internal byte immediate_params;
        internal SydavanObjKey results_key;
        internal SydavanObjKey params_key;
        internal SydavanObjKey exceptions_key;
    }

    /// <summary>
    /// Identifies the AppDomain whose callbacks and handles the native library keeps apart.
    /// </summary>
    internal sealed class MAppDomainID
    {
        internal MAppDomainID()
        {
        }
    }

    internal enum HandleReadyResult
    {
        Ready = 1
    }

    internal enum OpCode : uint
    {
        CallMethodOnMatch = 2
    }

    /// <summary>
    /// A byte array pinned in memory until disposed, so the native side can hold its address.
    /// </summary>
    internal sealed class PinnedBuffer : IDisposable
    {
        private readonly byte[] _bytes;
        private GCHandle _handle;

        internal PinnedBuffer(byte[] bytes)
        {
            _bytes = bytes;
            _handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        }

        internal IntPtr GetPinnedAddress()
        {
            return _handle.AddrOfPinnedObject();
        }

        internal byte[] GetBytes()
        {
            return _bytes;
        }

        public void Dispose()
        {
            lock (_bytes)
            {
                if (_handle.IsAllocated)
                    _handle.Free();
            }
        }
    }

    internal static class SysUtil
    {
        internal static bool BitIsSet(uint value, uint bits)
        {
            return (value & bits) == bits;
        }

        internal static bool BitIsClear(PutOptions value, PutOptions bits)
        {
            return (value & bits) == 0;
        }
    }
}
