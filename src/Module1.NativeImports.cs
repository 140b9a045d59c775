/*
 * Declares the native side of Module1: fixed-address static fields that record initialization
 * progress, exit-list bounds, a lock pointer and a reference count, plus extern bindings to C
 * runtime, C++ library, Windows, libc and libm functions. The externs carry no managed bodies, so
 * every call leaves the runtime and follows the declared calling convention and marshalling. The
 * closing predicates read __native_dllmain_reason and __native_vcclrit_reason. They treat
 * uint.MaxValue as "not inside", 1 as process attach and 0 as process detach. NeedsInitialization
 * combines the HasPerProcess/HasNative checks with the Default* flags and __native_startup_state
 * to decide whether startup work remains.
 */
using Microsoft.VisualC;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps this static at one address for the life of the domain, so native
    /// code may hold a pointer to it; the same holds for every field below that carries the
    /// attribute.
    /// </summary>
    [FixedAddressValueType]
    internal static int DomainUninitialized;

    /// <summary>
    /// Progress.State values are compared as enum members, not as raw ints, except where a cast to
    /// int is written, as in NeedsInitialization.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State InitializedPerAppDomain;

    [FixedAddressValueType]
    internal static bool IsDefaultDomain;

    [FixedAddressValueType]
    internal static Progress.State InitializedNative;

    [FixedAddressValueType]
    internal static int DomainInitialized;

    [FixedAddressValueType]
    internal static Progress.State InitializedVtables;

    [FixedAddressValueType]
    internal static Progress.State InitializedPerProcess;

    /// <summary>
    /// Paired with the begin and end pointers below, which are typed as pointers into a table of
    /// parameterless, void-returning function pointers; any code that walks the table must stay
    /// between begin and end.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Held as an untyped native pointer at a fixed address, so native code may read or replace it
    /// directly without going through managed accessors.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* _lock;

    [FixedAddressValueType]
    internal static int _ref_count;

    /// <summary>
    /// There is no DllImport here; MethodImplOptions.Unmanaged marks the body as native code, and
    /// SuppressUnmanagedCodeSecurity skips the unmanaged-code permission stack walk on each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// For every DllImport in this class the entry point is the method name, SetLastError makes the
    /// runtime capture the OS error code after the call, PreserveSig returns the raw value, and
    /// ExactSpelling = false lets the loader also probe a charset-suffixed name.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int p0);

    /// <summary>
    /// Bound like _getFiberPtrId, through MethodImplOptions.Unmanaged alone, with no named library
    /// to load.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    /// <summary>
    /// Uses StdCall, the Windows API convention, unlike the Cdecl runtime imports; p0 is in
    /// milliseconds, and 0 gives up the rest of the current time slice.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// With no CharSet given, the string argument is marshalled as an ANSI, null-terminated char
    /// pointer.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowModuleLoadException(string p0, Exception p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowModuleLoadException(string p0);

    /// <summary>
    /// Takes and returns nothing, so its only effects are on native state.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void cdj();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

    /// <summary>
    /// A delegate argument is marshalled as a native function pointer, so the caller must keep the
    /// EventHandler instance reachable for as long as native code may call it.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RegisterModuleUninitializer(EventHandler p0);

    /// <summary>
    /// In the C runtime _cexit runs exit-time cleanup without ending the process, so control
    /// returns to the caller afterwards.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    /// <summary>
    /// Does not return normally; with the default handler, terminate ends the process through
    /// abort.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    /// <summary>
    /// ThisCall passes p0 as the implicit object pointer; the result is another facet pointer that
    /// the caller does not own through this declaration.
    /// </summary>
    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.locale.facet* cdn(std.locale.facet* p0);

    /// <summary>
    /// p0 is caller-supplied storage that the constructor initializes in place from p1; each
    /// constructed string must later be passed once to basic_string_Destruct before its storage is
    /// reused or freed.
    /// </summary>
    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_string* basic_string_Construct(std.basic_string* p0, std.basic_string* p1);

    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void basic_string_Destruct(std.basic_string* p0);

    /// <summary>
    /// The returned pointer points into p0's own buffer, so it is valid only until the string is
    /// changed or destroyed.
    /// </summary>
    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* basic_string_c_str(std.basic_string* p0);

    /// <summary>
    /// The @ prefix lets the C# keyword serve as the method name, so the bound entry point is
    /// "new"; blocks from it go back through delete, not free.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    /// <summary>
    /// Takes an int selector; each _Lockit_ctor call must be balanced by _Lockit_dtor with the same
    /// value, or the lock it stands for stays held.
    /// </summary>
    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _Lockit_ctor(int p0);

    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _Lockit_dtor(int p0);

    /// <summary>
    /// ThisCall with p0 as the storage to initialize from p1; as with basic_string, construction is
    /// paired with exception_Destruct.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* exception_Construct(std.exception* p0, std.exception* p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void exception_Destruct(std.exception* p0);

    /// <summary>
    /// Ends the process at once, without running exit handlers or returning to managed code.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void abort();

    /// <summary>
    /// A value made by _encode_pointer must go back through _decode_pointer before it is called or
    /// dereferenced; _encoded_null gives the encoded form of null, so a stored slot can be tested
    /// for "empty" without decoding it.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encode_pointer(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _decode_pointer(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int cdw();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int cdx();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double cdy();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double cdz();

    /// <summary>
    /// Overload of the copy form above: p1 is a null-terminated byte string rather than another
    /// basic_string, and C# picks the overload from the pointer type passed.
    /// </summary>
    [DllImport("msvcp90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_string* basic_string_Construct(std.basic_string* p0, sbyte* p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* p0);

    /// <summary>
    /// Returns 0 on success; after the call p0 must not be used again, whatever the result.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);

    /// <summary>
    /// In C, abs(int.MinValue) has no representable result, so inputs should stay within
    /// int.MinValue+1 and int.MaxValue.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int abs(int p0);

    /// <summary>
    /// Math functions come from libm: exp overflows to infinity for large arguments, for example
    /// exp(1000).
    /// </summary>
    [DllImport("libm.so.6", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double exp(double p0);

    /// <summary>
    /// Declared StdCall, unlike the Cdecl runtime imports around it; the convention must match the
    /// export, or the stack is left unbalanced on x86.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Returns the count of whole elements written, which is less than p2 on error; sizes are uint,
    /// so a single call can move at most uint.MaxValue bytes in total.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    /// <summary>
    /// Takes a character as int and returns nonzero for '0' through '9'; for example, isdigit('7')
    /// is nonzero and isdigit('a') is 0.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int isdigit(int p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// Like fwrite, returns the number of complete elements read, which falls short of p2 at end of
    /// file or on error.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    /// <summary>
    /// Both arguments are null-terminated byte strings; a null result means the file was not
    /// opened, and it must be checked before fread, fwrite or fclose.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _invalid_parameter_noinfo();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    /// <summary>
    /// log(0) gives negative infinity and a negative argument gives NaN, so callers need to guard
    /// inputs at or below zero.
    /// </summary>
    [DllImport("libm.so.6", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double log(double p0);

    [DllImport("libm.so.6", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double pow(double p0, double p1);

    /// <summary>
    /// Takes the byte count as uint and may return null when no memory is available; the block is
    /// released with free from the same library.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint p0);

    /// <summary>
    /// A negative argument returns NaN rather than throwing, so a NaN result is the only sign of
    /// bad input.
    /// </summary>
    [DllImport("libm.so.6", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double sqrt(double p0);

    /// <summary>
    /// ThisCall with p0 as the type_info object; the name pointer is returned as a null-terminated
    /// byte string.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* type_info_name(type_info* p0, __type_info_node* p1);

    /// <summary>
    /// Three exception_Construct overloads bind to one entry name; C# chooses among them by the
    /// argument list (copy source, pointer to a message pointer, or none).
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* exception_Construct(std.exception* p0, sbyte** p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* exception_Construct(std.exception* p0);

    /// <summary>
    /// The returned message pointer belongs to p0 and should not be freed by the caller.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* exception_what(std.exception* p0);

    /// <summary>
    /// Returns an int status: 0 on success, and nonzero when p1, the destination size, is smaller
    /// than the p3 bytes requested or a pointer is null.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int memmove_s(void* p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// Returns p0; regions must not overlap, unlike memmove_s above.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* p0, void* p1, uint p2);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ced(byte* p0, byte* p1, byte* p2, int p3, int p4);

    /// <summary>
    /// The float* and byte* overloads of each name here share one native entry point; the native
    /// side receives raw addresses, so the element type passed must match what that code reads.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void cee(float* p0, float* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void cee(byte* p0, byte* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void cef(float* p0, float* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void cef(byte* p0, byte* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ceg(float* p0, float* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ceg(byte* p0, byte* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ceh(float* p0, float* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ceh(byte* p0, byte* p1, int p2, int p3, int* p4, int* p5, int* p6, int* p7, int p8);

    /// <summary>
    /// MarshalAs(U1) returns the bool as one byte to native callers; uint.MaxValue in
    /// __native_dllmain_reason marks "not inside", so any other value, including 0 and 1, yields
    /// true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInDllMain()
    {
        return ((__native_dllmain_reason != uint.MaxValue) ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInProcessAttach()
    {
        // Only the value 1 counts as process attach; for example, 2 returns false here while
        // IsInDllMain still returns true.
        return ((__native_dllmain_reason == 1u) ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInProcessDetach()
    {
        // Only 0 counts as process detach, so a value of uint.MaxValue or 1 returns false.
        return ((__native_dllmain_reason == 0u) ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInVcclrit()
    {
        // Same rule as IsInDllMain, applied to the vcclrit reason instead of the DllMain reason.
        return ((__native_vcclrit_reason != uint.MaxValue) ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeForManagedCode()
    {
        // True when outside DllMain, when the vcclrit reason is set, or when the DllMain reason is
        // neither attach nor detach; tracing dllmain 1 with vcclrit uint.MaxValue gives false,
        // dllmain 1 with vcclrit 0 gives true, and dllmain 2 gives true.
        return __native_dllmain_reason == uint.MaxValue
            || __native_vcclrit_reason != uint.MaxValue
            || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
    }

    internal unsafe static int DoNothing(void* cookie)
    {
        // The cookie is never read; KeepAlive receives a boxed constant rather than the cookie
        // itself.
        GC.KeepAlive(int.MaxValue);
        // Returns 0 on every path, whatever pointer, including null, is passed.
        return 0;
    }

    /// <summary>
    /// Worked trace: with HasPerProcess true and DefaultInitializedPerProcess true, the first
    /// branch fails; with HasNative true, DefaultInitializedNative false and a startup state of 0
    /// the result is true, while any nonzero state makes it false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // && binds tighter than ||, so this reads as (HasPerProcess and not
        // DefaultInitializedPerProcess) or (HasNative and not DefaultInitializedNative and startup
        // state 0). The state is compared as an int, so only the member whose value is 0 passes
        // the second branch.
        return (HasPerProcess() && !DefaultInitializedPerProcess) || (HasNative() && !DefaultInitializedNative && (int)__native_startup_state == 0);
    }
}
