// Stand-in for the C++/CLI runtime plumbing that the compiler puts in every mixed module
// (start-up, unload, atexit lists, facet registry, container debug helpers). It is not this
// library's logic, nothing in the library's jobs calls into it, and it does no real work: it
// holds only the types, fields and functions that Module1.NativeImports.cs and
// Module1.StartupAndConversions2D.cs name, so that they compile.
global using Progress = d.Progress;

using System;
using System.Runtime.InteropServices;

namespace d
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
        internal g handle;
    }

    internal class ThisModule
    {
    }
}

namespace std
{
    internal struct ak { }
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
internal struct g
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
    internal static bool mz;
    internal static bool my;
    internal static bool na;
    internal static bool nj;
    internal static int nb;
    internal static std._Fac_node* pi;
    internal static uint qu;
    internal static delegate*<void>* qv;
    internal static delegate*<void>* qw;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;

    internal static bool ti() => AppDomain.CurrentDomain.IsDefaultAppDomain();
    internal static bool tj() => !ti();

    internal static void tn()
    {
        to();
        tp();
        tq();
        tr();
        ts();
        tt();
        tu();
    }

    internal static void uc(d.LanguageSupport* support) => tn();
    internal static void uf() { }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }

    internal static void vp(object obj)
    {
        qx = GCHandle.ToIntPtr(GCHandle.Alloc(obj)).ToPointer();
    }

    internal static object vq() => qx == null ? null : GCHandle.FromIntPtr(new IntPtr(qx)).Target;

    internal static void vr()
    {
        if (qx != null)
        {
            GCHandle.FromIntPtr(new IntPtr(qx)).Free();
            qx = null;
        }
    }

    internal static int _atexit_m_appdomain(delegate*<void> pf) => 0;
    internal static void vi(std._Fac_node* node) { }

    internal static void bca(std._Aux_cont** _Left, std._Aux_cont** _Right)
    {
        std._Aux_cont* t = *_Left;
        *_Left = *_Right;
        *_Right = t;
    }

    internal static void bcb(int _Left, int _Right) { }
    internal static double bcc(double _X, int _Y) => Math.Pow(_X, _Y);
}
