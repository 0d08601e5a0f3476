/*
 * Stand-in for the IL2CPP interop layer (Il2CppInterop.Runtime and the Il2CppSystem types the game
 * hands over). There is no IL2CPP runtime here: every object is a plain managed one with a pointer
 * of its own, and no native field is ever found, so the plugin takes its managed paths.
 */
using System.Collections.Concurrent;

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>The base of every game object: a distinct non-zero pointer for the object's life.</summary>
    public class Il2CppObjectBase
    {
        private static long _next = 0x10000;

        public Il2CppObjectBase() : this(NewPointer())
        {
        }

        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }

        /// <summary>A pointer no other object has.</summary>
        public static IntPtr NewPointer() => new(Interlocked.Add(ref _next, 16));

        /// <summary>This object as <typeparamref name="T"/>, or null when it is not one.</summary>
        public T? TryCast<T>() where T : class => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>An array the game hands over (imported by the plugin, not used by it).</summary>
    public class Il2CppArrayBase<T>
    {
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Fields
{
    /// <summary>A field wrapper of the interop layer (imported by the plugin, not used by it).</summary>
    public class Il2CppReferenceField<T>
    {
    }
}

namespace Il2CppInterop.Runtime
{
    /// <summary>The one runtime type object of each class.</summary>
    public static class Il2CppType
    {
        private static readonly ConcurrentDictionary<System.Type, Il2CppSystem.Type> Types = new();

        public static Il2CppSystem.Type Of<T>() => Types.GetOrAdd(typeof(T), _ => new Il2CppSystem.Type());
    }

    /// <summary>The native class handle of a managed class: none, without a runtime.</summary>
    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr = IntPtr.Zero;
    }

    /// <summary>The runtime's field calls. No class has native fields here, so nothing is found.</summary>
    public static class IL2CPP
    {
        public static IntPtr GetIl2CppField(IntPtr klass, string name) => IntPtr.Zero;

        public static unsafe void il2cpp_field_static_get_value(IntPtr field, void* value)
        {
            *(IntPtr*)value = IntPtr.Zero;
        }
    }
}

namespace Il2CppSystem
{
    /// <summary>A runtime type; one per class, so equal classes compare equal.</summary>
    public sealed class Type : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>The game's list type.</summary>
    public class List<T> : IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new();

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T item) => _items.Add(item);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The game's dictionary type.</summary>
    public class Dictionary<TKey, TValue>
        where TKey : notnull
    {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items = new();

        public TValue this[TKey key]
        {
            get => _items[key];
            set => _items[key] = value;
        }

        public IEnumerable<TKey> Keys => _items.Keys;

        public IEnumerable<TValue> Values => _items.Values;

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value!);

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
    }
}
