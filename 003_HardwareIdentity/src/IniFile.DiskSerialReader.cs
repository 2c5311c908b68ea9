/*
 * Tries up to 16 physical drives in order, sends each a query structure through DeviceIoControl,
 * and returns the first non-empty serial string found in the reply. On platforms other than
 * Win32NT, each pass opens the SMARTVSD device instead. If any exception occurs, or no drive gives
 * a serial, the result is the string "-1".
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Management;
using System.Security.Principal;
namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        internal partial class DiskSerialReader
        {
            [ DllImport("kernel32.dll", EntryPoint = "CreateFile") ]
            private static extern IntPtr CreateFile(string fileName , uint desiredAccess , int shareMode , IntPtr
            securityAttributes , int creationDisposition , int flagsAndAttributes , IntPtr templateFile);

            [ DllImport("kernel32.dll", EntryPoint = "CloseHandle") ]
            private static extern bool CloseHandle(IntPtr handle);

            [ DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true) ]
            internal static extern bool DeviceIoControl(IntPtr device, uint controlCode, IntPtr
            inBuffer , uint inBufferSize , [ Out ] IntPtr outBuffer , uint outBufferSize , ref uint bytesReturned , IntPtr overlapped);

            internal static string ReadSerialNumber ( )
            {
                // The handle, query and buffer variables are declared once and reassigned on every
                // pass of the loop.
                try { string path = "" ; IntPtr handle = IntPtr . Zero ; QueryBuffer query
                = new QueryBuffer ( ) ; uint querySize = 0 ; IntPtr queryPointer = IntPtr . Zero ; IntPtr buffer ; uint
                bytesReturned = 0 ; DescriptorHeader descriptor = new DescriptorHeader ( ) ; long bufferAddress ; string serial ;
                for( int drive = 0 ; drive < 16 ; drive ++ ) { if( Environment . OSVersion . Platform == PlatformID
                . Win32NT ) { path = @"\\.\PhysicalDrive" + drive . ToString( ) ; handle = CreateFile( path ,
                0u , 3 , IntPtr . Zero , 3 , 0 , IntPtr . Zero ) ; } else { path = @"\\.\SMARTVSD"
                ; handle = CreateFile( path , 0u , 0 , IntPtr . Zero , 1 , 0 , IntPtr . Zero ) ; }
                // A handle of -1 means CreateFile failed, so the drive is skipped with no
                // unmanaged allocation. Otherwise the query struct is marshalled into its own
                // block, and a 1024-byte buffer receives the reply.
                if( ( int ) handle != - 1 ) { query = new QueryBuffer ( ) ; query . PropertyId = 0 ; query . QueryMode = 0 ; querySize = ( uint ) Marshal .
                SizeOf( typeof ( QueryBuffer ) ) ; queryPointer = Marshal . AllocHGlobal( ( int )
                querySize ) ; Marshal . StructureToPtr( query , queryPointer , true ) ; buffer = Marshal . AllocHGlobal( 1024 ) ;
                // The descriptor's offset is counted from the start of the buffer. For example, an
                // offset of 40 reads the ANSI string at buffer + 40. An offset of 0 gives an empty
                // serial.
                bytesReturned = 0 ; if( DeviceIoControl( handle ,
                2954240u , queryPointer , querySize , buffer , 1024u , ref bytesReturned ,
                IntPtr . Zero ) ) { descriptor = ( DescriptorHeader ) Marshal . PtrToStructure( buffer
                , typeof ( DescriptorHeader ) ) ; bufferAddress = buffer . ToInt64( ) ; if( descriptor . SerialNumberOffset
                != 0u ) { serial = Marshal . PtrToStringAnsi( ( IntPtr ) ( bufferAddress + descriptor . SerialNumberOffset ) ) ; } else {
                // A found serial frees both blocks and closes the handle before it is returned.
                // Otherwise the blocks are freed, the handle is closed and the next drive is
                // tried.
                serial = string . Empty ; } if( serial != null && serial . Length > 0 ) { Marshal .
                FreeHGlobal( buffer ) ; Marshal . FreeHGlobal( queryPointer ) ; CloseHandle( handle ) ; return serial ; } } Marshal .
                FreeHGlobal( buffer ) ; Marshal .
                FreeHGlobal( queryPointer ) ; } CloseHandle( handle ) ; } } catch { } return @"-1" ; }
            }
    }
}
