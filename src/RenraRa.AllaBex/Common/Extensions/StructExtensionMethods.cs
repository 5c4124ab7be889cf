using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class StructExtensionMethods
    {
        public enum Endianness
        {
            Little
        }

        /// <summary>
        /// Marshals a struct to its bytes, the numeric fields in the given byte order
        /// </summary>
        public static byte[] ToBytes<T>(this T value, Endianness endianness = Endianness.Little) where T : struct
        {
            byte[] data = new byte[Marshal.SizeOf<T>()];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }

            Reorder<T>(data, endianness);
            return data;
        }

        /// <summary>
        /// Reads a struct from bytes whose numeric fields are in the given byte order
        /// </summary>
        public static T ToStruct<T>(this byte[] data, Endianness endianness) where T : struct
        {
            byte[] copy = new byte[Marshal.SizeOf<T>()];
            Array.Copy(data, copy, copy.Length);
            Reorder<T>(copy, endianness);

            GCHandle handle = GCHandle.Alloc(copy, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        private static void Reorder<T>(byte[] data, Endianness endianness)
        {
            if (BitConverter.IsLittleEndian == (endianness == Endianness.Little))
                return;

            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (field.FieldType.IsPrimitive)
                    Array.Reverse(data, Marshal.OffsetOf<T>(field.Name).ToInt32(), Marshal.SizeOf(field.FieldType));
            }
        }
    }
}
