/*
 * Provides C-style helpers over the process heap: raw allocation and release, null-terminated byte
 * string length and copy, and manual reference counting of the owner record. The form, the message
 * filter and the entry point share that record through a pointer. The structs give a fixed field
 * layout for that pointer access, and the empty ones carry no data.
 */
using System.Runtime.InteropServices;

namespace APMCaller
{
    public struct TLSOwner
    {
        public int bExecuting;

        public int btnInitialAbort;

        public int btnExecuted;

        public int hWndTrigger;

        public int iRefCount;
    }

    /// <summary>
    /// ppStrings must hold at least iCount pointers to zero-terminated byte strings. No end marker
    /// follows the last entry.
    /// </summary>
    public unsafe struct TLSStringList
    {
        public int iCount;

        public sbyte** ppStrings;
    }

    public struct HWND__
    {
    }

    public struct _SYSTEMTIME
    {
    }

    public struct TLSUserConfig
    {
    }

    public struct TLSTools
    {
    }

    public struct TZenritorTools
    {
    }

    public struct TLSErrHandler
    {
    }

    public static unsafe partial class Module1
    {
        /// <summary>
        /// Blocks from here must be returned through free, because both use the HGlobal heap.
        /// </summary>
        public static void* malloc(uint dwSize)
        {
            return (void*)Marshal.AllocHGlobal((int)dwSize);
        }

        public static void free(void* p)
        {
            Marshal.FreeHGlobal((System.IntPtr)p);
        }

        /// <summary>
        /// Counts the bytes before the first zero, so "abc" followed by a zero gives 3. The pointer
        /// must be non-null and the string must be terminated.
        /// </summary>
        public static uint strlen(sbyte* pStr)
        {
            uint r = 0u;
            while (pStr[r] != 0)
            {
                r++;
            }
            return r;
        }

        /// <summary>
        /// The loop tests the byte only after copying it, so the terminator is copied too. pDest
        /// therefore needs strlen(pSrc) + 1 bytes.
        /// </summary>
        public static sbyte* strcpy(sbyte* pDest, sbyte* pSrc)
        {
            uint i = 0u;
            do
            {
                pDest[i] = pSrc[i];
            }
            while (pSrc[i++] != 0);
            return pDest;
        }

        public static void LSOwnerAddRef(TLSOwner* pLSOwner)
        {
            pLSOwner->iRefCount++;
        }

        /// <summary>
        /// Frees the block when the count reaches zero, so the pointer must not be touched after
        /// the last release.
        /// </summary>
        public static void LSOwnerRelease(TLSOwner* pLSOwner)
        {
            pLSOwner->iRefCount--;
            if (pLSOwner->iRefCount == 0)
            {
                free(pLSOwner);
            }
        }
    }
}
