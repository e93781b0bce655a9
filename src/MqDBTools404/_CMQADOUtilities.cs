/*
 * Declares a COM dispatch interface, identified by its GUID, through which .NET code calls
 * GetMaxID on a COM object, passing an ADO connection together with table, field and optional
 * filter strings. ComImport together with TypeIdentifier marks the interface for type equivalence,
 * so the runtime treats it as the same type as any other declaration that carries that GUID.
 */
using System.Runtime.InteropServices;

namespace MqDBTools404
{
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("AC25F5F5-4227-11D4-9703-00105AA730A1")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface _CMQADOUtilities
    {
        
        /// <summary>
        /// Each argument is passed by reference and marshalled in both directions, the connection
        /// as a COM interface pointer and the strings as BSTRs, so the COM side may change them;
        /// strWhere may be left out.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809346)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetMaxID(
                    [System.Runtime.InteropServices.InAttribute()]
                    [System.Runtime.InteropServices.OutAttribute()]
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            ref ADODB.Connection cnConnection, 
                    [System.Runtime.InteropServices.InAttribute()]
                    [System.Runtime.InteropServices.OutAttribute()]
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            ref string strTableName, 
                    [System.Runtime.InteropServices.InAttribute()]
                    [System.Runtime.InteropServices.OutAttribute()]
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            ref string strFieldName, 
                    [System.Runtime.InteropServices.InAttribute()]
                    [System.Runtime.InteropServices.OutAttribute()]
                    [System.Runtime.InteropServices.OptionalAttribute()]
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            ref string strWhere);
    }
}
