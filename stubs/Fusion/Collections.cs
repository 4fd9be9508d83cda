// Stand-in for Photon Fusion's networked value types (NetworkString, NetworkBool, NetworkDictionary, buffer element access); not the real SDK.
using System;
using System.Collections.Generic;

namespace Fusion
{
    public interface INetworkStruct { }

    public unsafe interface IElementReaderWriter<T>
    {
        T Read(byte* data, int index);
        void Write(byte* data, int index, T val);
        int GetElementWordCount();
    }

    /// <summary>Size marker of NetworkString.</summary>
    public struct _512 { }

    public struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : unmanaged
    {
        private string m_value;

        public bool Equals(NetworkString<TSize> other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is NetworkString<TSize> s && Equals(s);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => m_value ?? "";
        public static implicit operator NetworkString<TSize>(string value) => new NetworkString<TSize> { m_value = value };
        public static implicit operator string(NetworkString<TSize> value) => value.ToString();
    }

    public struct NetworkBool : IEquatable<NetworkBool>
    {
        private bool m_value;

        public bool Equals(NetworkBool other) => m_value == other.m_value;
        public override bool Equals(object obj) => obj is NetworkBool b && Equals(b);
        public override int GetHashCode() => m_value.GetHashCode();
        public override string ToString() => m_value.ToString();
        public static implicit operator NetworkBool(bool value) => new NetworkBool { m_value = value };
        public static implicit operator bool(NetworkBool value) => value.m_value;
    }

    /// <summary>Networked values that NetworkBehaviour.MakeRef must create with storage, and the tick must copy to compare.</summary>
    internal interface INetworkedStorage
    {
        object Create();
        object Copy();
    }

    /// <summary>Fusion's generated element reader/writer of T (Fusion.CodeGen.{T}ReaderWriter), found as the weaver wires it.</summary>
    internal static class ElementReaderWriter<T>
    {
        public static readonly IElementReaderWriter<T> Instance = (IElementReaderWriter<T>)typeof(ElementReaderWriter<T>).Assembly
            .GetType("Fusion.CodeGen." + typeof(T).Name + "ReaderWriter", true).GetMethod("GetInstance").Invoke(null, null);
    }

    /// <summary>
    /// Holds its entries once NetworkBehaviour.MakeRef created it (`ref NetworkDictionary&lt;K, V&gt; X =&gt; ref MakeRef&lt;...&gt;()`);
    /// a default one (`=&gt; default`, which only Fusion's weaver can back) reads as empty and refuses writes.
    /// A copy (a tick's record, another runner's state) goes through a network buffer, written and read
    /// with the generated element reader/writers.
    /// </summary>
    public struct NetworkDictionary<K, V> : IEquatable<NetworkDictionary<K, V>>, INetworkedStorage
    {
        private Dictionary<K, V> m_data;

        private Dictionary<K, V> Data => m_data ?? throw new InvalidOperationException(
            "NetworkDictionary has no storage: declare the [Networked] property as `ref NetworkDictionary<K, V> Name => ref MakeRef<NetworkDictionary<K, V>>()`.");

        public int Count => m_data?.Count ?? 0;
        public V this[K key] => m_data != null ? m_data[key] : throw new KeyNotFoundException(key?.ToString());
        public bool ContainsKey(K key) => m_data != null && m_data.ContainsKey(key);
        public bool Add(K key, V value) => Data.TryAdd(key, value);
        public void Set(K key, V value) => Data[key] = value;

        object INetworkedStorage.Create() => new NetworkDictionary<K, V> { m_data = new Dictionary<K, V>() };
        unsafe object INetworkedStorage.Copy()
        {
            if (m_data == null) return this;
            IElementReaderWriter<K> keys = ElementReaderWriter<K>.Instance;
            IElementReaderWriter<V> values = ElementReaderWriter<V>.Instance;
            int count = m_data.Count, keyBytes = count * keys.GetElementWordCount() * 4;
            var copy = new Dictionary<K, V>(count);
            fixed (byte* buffer = new byte[keyBytes + count * values.GetElementWordCount() * 4])
            {
                int i = 0;
                foreach (var pair in m_data)
                {
                    keys.Write(buffer, i, pair.Key);
                    values.Write(buffer + keyBytes, i++, pair.Value);
                }
                for (i = 0; i < count; i++) copy[keys.Read(buffer, i)] = values.Read(buffer + keyBytes, i);
            }
            return new NetworkDictionary<K, V> { m_data = copy };
        }

        public bool Equals(NetworkDictionary<K, V> other)
        {
            if (Count != other.Count) return false;
            if (Count == 0) return true;
            foreach (var pair in m_data)
            {
                if (!other.m_data.TryGetValue(pair.Key, out V v) || !EqualityComparer<V>.Default.Equals(v, pair.Value)) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => obj is NetworkDictionary<K, V> d && Equals(d);
        public override int GetHashCode() => Count;
    }

    /// <summary>Fusion's inspector-friendly dictionary; here a plain Dictionary.</summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
