/*
 * Converts between byte arrays and marshalable structs by staging the data in a block of unmanaged
 * memory: BytesToStruct copies bytes in and reads a struct out, StructToBytes does the reverse,
 * and each frees its block in a finally so the memory is released even when marshalling throws.
 */
using System;
using System.Runtime.InteropServices;

namespace CmdToolSet.ToolSet.Basic
{
    public class ByteStructTransformer
    {
        public static object BytesToStruct(byte[] bytes, Type structType)
        {
            if (bytes == null)
            {
                return null;
            }

            // The array must hold at least SizeOf(structType) bytes or Marshal.Copy throws; any
            // extra bytes are ignored.
            int size = Marshal.SizeOf(structType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);

                return Marshal.PtrToStructure(buffer, structType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
