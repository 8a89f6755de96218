/*
 * Declares private helper types nested in CodeEmitter. The abstract Operand defines typed
 * conversions, field get/set, boxed value access and cloning. NestedAccessor implements Operand by
 * forwarding every call to a wrapped operand and adding a full memory fence around it.
 * Collection<T> is a growable array-backed list. The delegates, the interface, the enum and
 * ReaderBase are declarations only, with no logic of their own here.
 */
using System;
using System.Reflection;
using System.Threading;

public partial class CodeEmitter
{
    private sealed partial class NestedAccessor : Operand
    {
        /// <summary>
        /// The wrapped operand that receives every forwarded call. It is assigned once in the
        /// constructor and never replaced, so one NestedAccessor always fronts the same inner
        /// operand.
        /// </summary>
        private readonly Operand inner;

        public NestedAccessor(Operand inner)
        {
            this.inner = inner;
        }

        public override bool ToBoolean()
        {
            bool value = inner.ToBoolean();
            // Every read calls the inner operand first and then issues a full fence. Later memory
            // accesses by this thread therefore cannot be reordered ahead of the value just read.
            Thread.MemoryBarrier();
            return value;
        }

        public override float ToSingle()
        {
            float value = inner.ToSingle();
            Thread.MemoryBarrier();
            return value;
        }

        public override byte ToByte()
        {
            byte value = inner.ToByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override object GetField(FieldInfo field)
        {
            object value = inner.GetField(field);
            Thread.MemoryBarrier();
            return value;
        }

        public override void SetField(FieldInfo field, object value)
        {
            // Writes take the fence first, so all earlier memory accesses complete before the
            // value reaches the inner operand. This mirrors the read side, where the fence comes
            // after the forwarded call.
            Thread.MemoryBarrier();
            inner.SetField(field, value);
        }

        public override object GetBoxedValue()
        {
            object value = inner.GetBoxedValue();
            Thread.MemoryBarrier();
            return value;
        }

        public override Operand Clone()
        {
            // No copy is made. The caller gets this same wrapper, so writes through either
            // reference reach the same inner operand.
            return this;
        }

        public override ushort ToUInt16()
        {
            ushort value = inner.ToUInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public override ulong ToUInt64()
        {
            ulong value = inner.ToUInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override int ToInt32()
        {
            int value = inner.ToInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override double ToDouble()
        {
            double value = inner.ToDouble();
            Thread.MemoryBarrier();
            return value;
        }

        public override void SetValue(object value)
        {
            Thread.MemoryBarrier();
            inner.SetValue(value);
        }

        public override Operand Unsupported()
        {
            // The operand returned by the inner call is passed back as is, not wrapped. Accesses
            // made through it get no fence from this class.
            Operand value = inner.Unsupported();
            Thread.MemoryBarrier();
            return value;
        }

        public override uint ToUInt32()
        {
            uint value = inner.ToUInt32();
            Thread.MemoryBarrier();
            return value;
        }
    }

    /// <summary>
    /// The first count slots of items are live. Every index check compares against count, not
    /// against the array's length.
    /// </summary>
    private sealed class Collection<T>
    {
        private int count;
        private T[] items;

        public void SetItem(int index, T value)
        {
            // The valid range is 0 to count - 1. Slots beyond count may exist in the array but are
            // rejected.
            if (index < 0 || index >= count)
            {
                throw new IndexOutOfRangeException();
            }
            items[index] = value;
        }

        public T GetItem(int index)
        {
            if (index < 0 || index >= count)
            {
                throw new IndexOutOfRangeException();
            }
            return items[index];
        }

        public void Insert(int index, T value)
        {
            // index == count is allowed and appends, so inserting into an empty collection works
            // only at index 0.
            if (index > count)
            {
                throw new IndexOutOfRangeException();
            }
            if (items.Length == count)
            {
                EnsureCapacity(count + 1);
            }
            if (index < count)
            {
                // Opens a gap by shifting the tail right by one. For example, with count 3 and
                // index 1, items 1..2 move to 2..3 and the new value lands at 1.
                Array.Copy(items, index, items, index + 1, count - index);
            }
            items[index] = value;
            count++;
        }

        public void RemoveAt(int index)
        {
            if (index >= count)
            {
                throw new IndexOutOfRangeException();
            }
            // count is reduced first, so count - index is the number of items after the removed
            // one. For example, with count 5 and index 1, count becomes 4 and three items shift
            // from 2..4 to 1..3.
            count--;
            if (index < count)
            {
                Array.Copy(items, index + 1, items, index, count - index);
            }
        }

        public T Pop()
        {
            if (count == 0)
            {
                throw new IndexOutOfRangeException();
            }
            int last = count - 1;
            T value = items[last];
            count = last;
            // The vacated slot is reset to default so the array no longer holds the popped value.
            items[count] = default(T);
            return value;
        }

        public int GetCount()
        {
            return count;
        }

        public int IndexOf(T value)
        {
            // The search covers only the first count slots, so leftover array contents beyond
            // count never match.
            return Array.IndexOf(items, value, 0, count);
        }

        private void EnsureCapacity(int required)
        {
            if (items.Length >= required)
            {
                return;
            }
            // Capacity doubles from the current length, or starts at 4 when the array is empty: 0
            // → 4, 4 → 8, 8 → 16. The result is capped at the constant below and raised to
            // required if doubling still falls short.
            int capacity = items.Length == 0 ? 4 : items.Length * 2;
            if (capacity > 2146435071)
            {
                capacity = 2146435071;
            }
            if (capacity < required)
            {
                capacity = required;
            }
            Array.Resize(ref items, capacity);
        }

        public void Add(T value)
        {
            if (items.Length == count)
            {
                EnsureCapacity(count + 1);
            }
            items[count] = value;
            count++;
        }

        public void Clear()
        {
            if (count > 0)
            {
                // Only the live slots are zeroed. The array keeps its capacity for reuse.
                Array.Clear(items, 0, count);
                count = 0;
            }
        }

        public T PeekLast()
        {
            if (count == 0)
            {
                throw new IndexOutOfRangeException();
            }
            // Returns the last live item without removing it, throwing on empty exactly as Pop
            // does.
            return items[count - 1];
        }
    }

    /// <summary>
    /// Contract that NestedAccessor implements. Callers read and write a value through typed
    /// conversions, reflection-based field access and boxed get/set.
    /// </summary>
    private abstract class Operand
    {
        public abstract bool ToBoolean();
        public abstract float ToSingle();
        public abstract byte ToByte();
        public abstract object GetField(FieldInfo field);
        public abstract void SetField(FieldInfo field, object value);
        public abstract object GetBoxedValue();
        public abstract Operand Clone();
        public abstract ushort ToUInt16();
        public abstract ulong ToUInt64();
        public abstract int ToInt32();
        public abstract double ToDouble();
        public abstract void SetValue(object value);
        public abstract Operand Unsupported();
        public abstract uint ToUInt32();
    }

    private delegate void Handler(CodeEmitter emitter);

    /// <summary>
    /// Each member's value equals the number in its name.
    /// </summary>
    private enum CallingConventionFlags
    {
        Value9 = 9,
        Value15 = 15,
        Value32 = 32,
        Value6 = 6,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value5 = 5,
        Value64 = 64,
        Value11 = 11,
        Value10 = 10,
        Value0 = 0,
        Value7 = 7,
        Value16 = 16,
        Value4 = 4,
        Value8 = 8,
    }

    private interface GenericAccessor
    {
        void Handle(object value);
        GenericAccessor Next();
        /// <summary>
        /// Takes a raw pointer, so implementations and callers need an unsafe context.
        /// </summary>
        unsafe void SetPointer(void* pointer);
        Type GetStoredType();
        object GetValue();
    }

    /// <summary>
    /// Receives a value together with an integer index and returns a replacement object.
    /// </summary>
    private delegate object ValueMapper(object value, int index);

    private abstract class ReaderBase
    {
        public abstract void Store(object value);
        public abstract object Load();
    }

    private delegate void ExceptionHandler();
}
