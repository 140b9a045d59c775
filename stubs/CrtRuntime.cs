// Stand-in for the C++/CLI runtime plumbing that the compiler puts in every mixed module
// (start-up, unload, atexit lists, facet registry, container debug helpers). It is not this
// library's logic, nothing in the library's jobs calls into it, and it does no real work: it
// holds only the types, fields and functions that Module1.NativeImports.cs and
// Module1.StartupAndConversions2D.cs name, so that they compile.
global using Progress = CrtImplementationDetails.Progress;

using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State
        {
            Uninitialized,
            Started,
            Initialized
        }
    }

    internal struct LanguageSupport
    {
        internal gcroot handle;
    }

    internal class ThisModule
    {
    }
}

namespace std
{
    internal struct basic_string { }
    internal struct exception { }
    internal struct logic_error { }
    internal struct runtime_error { }
    internal struct _Container_base_aux { }
    internal struct _Aux_cont { }
    internal struct _Iterator_base_aux { }
    internal struct _Fac_node { }
    internal struct bf { }

    internal struct locale
    {
        internal struct facet { }
    }
}

/// <summary>
/// The slot that holds a GCHandle as an int.
/// </summary>
internal struct gcroot
{
    internal int handle;
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal struct _EXCEPTION_POINTERS { }
internal struct _s__ThrowInfo { }
internal struct _iobuf { }
internal struct type_info { }
internal struct __type_info_node { }

internal unsafe partial class Module1
{
    internal static bool Entered;
    internal static bool DefaultInitializedPerProcess;
    internal static bool DefaultInitializedNative;
    internal static bool DefaultInitializedNativeFromCctor;
    internal static int DomainCount;
    internal static std._Fac_node* _Fac_head;
    internal static uint __exit_list_size;
    internal static delegate*<void>* __onexitbegin_m;
    internal static delegate*<void>* __onexitend_m;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;

    internal static bool HasPerProcess() => AppDomain.CurrentDomain.IsDefaultAppDomain();
    internal static bool HasNative() => !HasPerProcess();

    internal static void InitFields()
    {
        InitDomainInitialized();
        InitDomainUninitialized();
        InitIsDefaultDomain();
        InitInitializedVtables();
        InitInitializedNative();
        InitInitializedPerProcess();
        InitInitializedPerAppDomain();
    }

    internal static void Initialize(CrtImplementationDetails.LanguageSupport* support) => InitFields();
    internal static void UninitializeDefaultDomain() { }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }

    internal static void _lock_Set(object obj)
    {
        _lock = GCHandle.ToIntPtr(GCHandle.Alloc(obj)).ToPointer();
    }

    internal static object _lock_Get() => _lock == null ? null : GCHandle.FromIntPtr(new IntPtr(_lock)).Target;

    internal static void _lock_Destruct()
    {
        if (_lock != null)
        {
            GCHandle.FromIntPtr(new IntPtr(_lock)).Free();
            _lock = null;
        }
    }

    internal static int _atexit_m_appdomain(delegate*<void> pf) => 0;
    internal static void _Fac_node_Destruct(std._Fac_node* node) { }

    internal static void swap(std._Aux_cont** _Left, std._Aux_cont** _Right)
    {
        std._Aux_cont* t = *_Left;
        *_Left = *_Right;
        *_Right = t;
    }

    internal static void swap(int _Left, int _Right) { }
    internal static double _Pow_int(double _X, int _Y) => Math.Pow(_X, _Y);
}
