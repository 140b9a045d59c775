/*
 * Sets up and tears down a module's runtime state, and converts between numeric buffer types.
 * _Initialize counts the domain in DomainCount, runs the staged startup, and keeps a message in a
 * GCHandle-backed holder so that a failure names the stage that was running. DomainUnload and
 * Cleanup take the count back down, and the last one out also runs per-process teardown. A
 * reference-counted lock object guards the exit lists, and a linked list of facets is freed at
 * module exit. The rest resizes 1D and 2D pixel buffers and copies, clamps or min–max stretches
 * elements between byte, int, float, double and complex grids; every conversion first resizes its
 * output to the input's shape.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using std;

internal partial class Module1
{
	/// <summary>
	/// Returns the Entered field unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsUninitialization()
	{
		return Entered;
	}

	/// <summary>
	/// Each Init method from here to InitInitializedPerAppDomain only writes one shared progress
	/// field back to its starting value (0, false or Uninitialized) and checks nothing.
	/// </summary>
	internal static void InitDomainInitialized()
	{
		DomainInitialized = 0;
	}

	internal static void InitDomainUninitialized()
	{
		DomainUninitialized = 0;
	}

	internal static void InitIsDefaultDomain()
	{
		IsDefaultDomain = false;
	}

	internal static void InitInitializedVtables()
	{
		InitializedVtables = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	internal static void InitInitializedNative()
	{
		InitializedNative = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	internal static void InitInitializedPerProcess()
	{
		InitializedPerProcess = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	internal static void InitInitializedPerAppDomain()
	{
		InitializedPerAppDomain = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	/// <summary>
	/// The stage message is stored before InitFields runs, so if InitFields throws, a later
	/// gcroot_Get on the holder reads this text.
	/// </summary>
	internal unsafe static void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* support)
	{
		gcroot_Assign((gcroot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitFields();
	}

	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* support)
	{
		// DomainUnload becomes the handler for the unload events, and it does the per-domain
		// teardown when they fire.
		gcroot_Assign((gcroot*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the per-process exit callbacks and clears the default-domain flags; the cookie argument
	/// is not read, and the result is always 0.
	/// </summary>
	internal unsafe static int _UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		DefaultInitializedPerProcess = false;
		// _cexit runs only when DefaultInitializedNativeFromCctor is set, and the startup state is
		// reset with it so that a later load starts from uninitialized.
		if (DefaultInitializedNativeFromCctor)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			DefaultInitializedNativeFromCctor = false;
		}
		DefaultInitializedNative = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// DomainInitialized must be non-zero, and the exchange on DomainUninitialized lets only the
		// first caller in; a second firing of the unload or exit event does nothing.
		if (DomainInitialized != 0 && Interlocked.Exchange(ref DomainUninitialized, 1) == 0)
		{
			// The count is read before the callback runs, so only the last caller runs
			// UninitializeDefaultDomain after its own exit callbacks.
			bool isLast = Interlocked.Decrement(ref DomainCount) == 0;
			_app_exit_callback();
			if (isLast)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Cleanup takes back the one DomainCount increment made by _Initialize. If teardown throws,
	/// both exceptions go to ThrowNestedModuleLoadException, so the original load failure in
	/// innerException is not lost; support is not read.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
	{
		try
		{
			// The decrement comes before the exit callbacks, as in DomainUnload, so a single
			// caller is picked to run the default-domain teardown.
			bool isLast = Interlocked.Decrement(ref DomainCount) == 0;
			UninitializeAppDomain();
			if (isLast)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void _Initialize(CrtImplementationDetails.LanguageSupport* support)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The text stored in the holder is what ThrowModuleLoadException reports if any later
			// step throws, so each stage sets its message before doing its work.
			gcroot_Assign((gcroot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The empty try with the work in finally keeps a thread abort from landing between
				// the increment of DomainCount and the setting of flag, so the catch undoes the count only
				// if it was really taken.
				Interlocked.Increment(ref DomainCount);
				flag = true;
			}
			// Initialize does the staged startup, and any exception from it lands in the catch
			// below.
			Initialize(support);
		}
		catch (Exception ex)
		{
			// Cleanup is called only when DomainCount was raised, so a failure before the increment never pulls
			// the shared count below its true value.
			if (flag)
			{
				Cleanup(support, ex);
			}
			// If Cleanup throws its nested exception, control leaves before this line and it is
			// not reached.
			ThrowModuleLoadException(gcroot_Get((gcroot*)support), ex);
		}
	}

	/// <summary>
	/// The LanguageSupport block starts with the gcroot holder, so constructing it allocates the
	/// handle; this must happen before any gcroot_Assign or gcroot_Get.
	/// </summary>
	internal unsafe static CrtImplementationDetails.LanguageSupport* LanguageSupport_Construct(CrtImplementationDetails.LanguageSupport* support)
	{
		gcroot_Construct((gcroot*)support);
		return support;
	}

	/// <summary>
	/// Frees the holder's handle, so it must come after the last gcroot_Get.
	/// </summary>
	internal unsafe static void LanguageSupport_Destruct(CrtImplementationDetails.LanguageSupport* support)
	{
		gcroot_Destruct((gcroot*)support);
	}

	[DebuggerStepThrough]
	internal unsafe static gcroot* gcroot_Construct(gcroot* holder)
	{
		// The holder's first 4 bytes hold a GCHandle stored as an int, so this layout assumes
		// 4-byte pointers. The handle starts with no target, and gcroot_Assign fills it later.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(null);
		*(int*)holder = (int)ptr.ToPointer();
		return holder;
	}

	/// <summary>
	/// The slot is zeroed after Free, so Assign and Get must not be used on the holder until
	/// gcroot_Construct runs again.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void gcroot_Destruct(gcroot* holder)
	{
		IntPtr value = new IntPtr(*(int*)holder);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Free();
		*(int*)holder = 0;
	}

	/// <summary>
	/// Only the target of the existing handle is replaced, and no new handle is allocated; the ex
	/// parameter carries the stage message.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static gcroot* gcroot_Assign(gcroot* holder, string ex)
	{
		IntPtr value = new IntPtr(*(int*)holder);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Target = ex;
		return holder;
	}

	/// <summary>
	/// The holder only ever receives strings through gcroot_Assign, so the cast to string holds.
	/// </summary>
	internal unsafe static string gcroot_Get(gcroot* holder)
	{
		IntPtr value = new IntPtr(*(int*)holder);
		GCHandle gCHandle = (GCHandle)value;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Returns _Left as is; no data is copied from _Right.
	/// </summary>
	[SpecialName]
	internal unsafe static _Container_base_aux* _Container_base_aux_Assign(_Container_base_aux* _Left, _Container_base_aux* _Right)
	{
		return _Left;
	}

	/// <summary>
	/// The message string object sits at byte offset 12 inside the error object, and its c_str
	/// pointer is returned; runtime_error_what reads the same offset.
	/// </summary>
	internal unsafe static sbyte* logic_error_what(logic_error* error)
	{
		sbyte* result = basic_string_c_str((basic_string*)&((byte*)error)[12]);
		return result;
	}

	internal unsafe static sbyte* runtime_error_what(runtime_error* error)
	{
		return basic_string_c_str((basic_string*)&((byte*)error)[12]);
	}

	/// <summary>
	/// A nonzero result from _atexit_m_appdomain means the registration failed, and abort then ends
	/// the process instead of continuing without the exit call.
	/// </summary>
	internal unsafe static void _AtModuleExit_m(delegate*<void> pf)
	{
		if (_atexit_m_appdomain(pf) != 0)
		{
			abort();
		}
	}

	/// <summary>
	/// Uses the same 8-byte layout as _Facet_Register_m: the next pointer goes at offset 0 and the
	/// facet pointer at offset 4.
	/// </summary>
	internal unsafe static _Fac_node* _Fac_node_Construct(_Fac_node* node, _Fac_node* _Nextarg, locale.facet* _Facptrarg)
	{
		*(int*)node = (int)_Nextarg;
		*(int*)&((byte*)node)[4] = (int)_Facptrarg;
		return node;
	}

	/// <summary>
	/// _Facet_Register_m registers this to run at module exit. Under the _Lockit taken with flag 0,
	/// it pops nodes from _Fac_head until the list is empty and frees each one.
	/// </summary>
	internal unsafe static void _Fac_tidy_m()
	{
		bool flag = false;
		int dwFlags = 0;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				_Lockit_ctor(dwFlags);
				flag = true;
			}
			while (_Fac_head != null)
			{
				_Fac_node* node = _Fac_head;
				// The next pointer is read before the node is deleted, because the node's memory
				// is gone after the delete.
				_Fac_head = (_Fac_node*)*(int*)_Fac_head;
				_Fac_node_Delete(node, 1u);
			}
		}
		finally
		{
			if (flag)
			{
				// _Lockit_dtor runs only when _Lockit_ctor did, so the two calls stay paired even if the
				// _Lockit_ctor finally was never reached.
				_Lockit_dtor(dwFlags);
			}
		}
	}

	/// <summary>
	/// Bit 0 of flags decides whether the node's memory is released after it is destructed; the
	/// same address is returned either way.
	/// </summary>
	internal unsafe static void* _Fac_node_Delete(_Fac_node* node, uint flags)
	{
		_Fac_node_Destruct(node);
		if ((flags & 1u) != 0)
		{
			delete((void*)node);
		}
		return (void*)node;
	}

	internal unsafe static void _Facet_Register_m(locale.facet* facet)
	{
		// Exit cleanup is registered whenever the list is empty. After _Fac_tidy_m empties the
		// list, the next registration arranges cleanup again.
		if (_Fac_head == null)
		{
			_AtModuleExit_m((delegate*<void>)(&_Fac_tidy_m));
		}
		// Node layout is 8 bytes: the next pointer at offset 0 and the facet pointer at offset 4.
		// Each new node goes on the head of _Fac_head.
		_Fac_node* ptr = (_Fac_node*)@new(8u);
		bool flag = false;
		_Fac_node* result;
		try
		{
			if (ptr != null)
			{
				*(int*)ptr = (int)_Fac_head;
				*(int*)&((byte*)ptr)[4] = (int)facet;
				result = ptr;
			}
			else
			{
				result = null;
			}
			// flag is set once the node is filled in, so the finally frees the new node only if an
			// exception left the try early.
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr);
			}
		}
		_Fac_head = result;
	}

	/// <summary>
	/// Returns _Left unchanged and assigns nothing.
	/// </summary>
	[SpecialName]
	internal unsafe static bf* vl(bf* _Left, bf* _Right)
	{
		return _Left;
	}

	/// <summary>
	/// _lock holds a GCHandle in pointer form. It is rebuilt and boxed here, or null is returned
	/// when no handle is stored.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType _lock_Handle()
	{
		if (_lock != null)
		{
			IntPtr value = new IntPtr(_lock);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal unsafe static void _lock_Construct(object obj)
	{
		_lock = null;
		_lock_Set(obj);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		int result;
		// Returns true exactly when _lock_Get yields a non-null object.
		if (_lock_Get() != null)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void AddLockRef()
	{
		if (!IsLockInitialized())
		{
			// When no lock object exists, a new one is made and the count restarts at 0, so the
			// first AddLockRef leaves _ref_count at 1.
			object pthis = new object();
			_lock = null;
			_lock_Set(pthis);
			_ref_count = 0;
		}
		_ref_count++;
	}

	/// <summary>
	/// There is no check against going below zero, so each call must match an earlier AddLockRef.
	/// </summary>
	[DebuggerStepThrough]
	internal static void RemoveLockRef()
	{
		_ref_count--;
		// _lock_Destruct runs only when the last holder releases its count.
		if (_ref_count == 0)
		{
			_lock_Destruct();
		}
	}

	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// The lock object must already exist; Monitor.Enter throws ArgumentNullException on a null
		// object.
		Monitor.Enter(_lock_Get());
	}

	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		// Must be called on the thread that entered the lock, or Monitor.Exit throws
		// SynchronizationLockException.
		Monitor.Exit(_lock_Get());
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		// The lock is entered only if the lock object exists. The result tells the caller whether
		// a matching TryExitLock is owed.
		bool result = false;
		if (IsLockInitialized())
		{
			Monitor.Enter(_lock_Get());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		// Mirrors TryEnterLock and should be called only when TryEnterLock returned true.
		bool result = false;
		if (IsLockInitialized())
		{
			Monitor.Exit(_lock_Get());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __alloc_global_lock()
	{
		// Takes a reference and then reports whether a lock object exists; both exit-list setups
		// test this result.
		AddLockRef();
		return IsLockInitialized();
	}

	/// <summary>
	/// Does the same work as RemoveLockRef and releases one reference taken by __alloc_global_lock.
	/// </summary>
	[DebuggerStepThrough]
	internal static void __dealloc_global_lock()
	{
		_ref_count--;
		if (_ref_count == 0)
		{
			_lock_Destruct();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (__alloc_global_lock() == flag)
		{
			// The 128 bytes hold 32 four-byte entries (32 × 4 = 128), which is why
			// __exit_list_size is 32.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			// The stored begin pointer is kept encoded, and begin equal to end marks the list as
			// empty. The method returns 1 on success and 0 when no lock object exists.
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (__alloc_global_lock() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// This returns 1 even when __alloc_global_lock reports no lock object.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle ThisModuleHandle()
	{
		// Gives the handle of the module that defines ThisModule, which is the module whose tokens
		// ResolveMethod looks up.
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = ThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// The first 4 bytes of the aux object hold the container pointer, and _Getcont reads it back
	/// from there.
	/// </summary>
	internal unsafe static _Aux_cont* _Aux_cont_Construct(_Aux_cont* aux, _Container_base_aux* _Pcont)
	{
		*(int*)aux = (int)_Pcont;
		return aux;
	}

	internal unsafe static _Container_base_aux* _Getcont(_Aux_cont* aux)
	{
		_Container_base_aux* result = (_Container_base_aux*)*(int*)aux;
		return result;
	}

	internal unsafe static _Container_base_aux* _Container_base_aux_Construct(_Container_base_aux* _Left)
	{
		return _Left;
	}

	internal unsafe static void _Swap_aux(_Container_base_aux* _Left, _Container_base_aux* _Right)
	{
		swap((_Aux_cont**)_Left, (_Aux_cont**)_Right);
		swap(*(int*)_Left, *(int*)_Right);
	}

	internal unsafe static void _Container_base_aux_Destruct(_Container_base_aux* _Left)
	{
	}

	/// <summary>
	/// A zero first word means the iterator has no container; _Has_container tests exactly this.
	/// </summary>
	internal unsafe static _Iterator_base_aux* _Iterator_base_aux_Construct(_Iterator_base_aux* iterator)
	{
		*(int*)iterator = 0;
		return iterator;
	}

	internal unsafe static void _Set_container(_Iterator_base_aux* iterator, _Container_base_aux* _Pcont)
	{
		*(int*)iterator = *(int*)_Pcont;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool _Same_container(_Iterator_base_aux* _Left, _Iterator_base_aux* _Other)
	{
		// Two iterators match when their stored first words are equal; two iterators with no
		// container (both 0) also count as the same.
		int result = (*(int*)_Left == *(int*)_Other) ? 1 : 0;
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool _Has_container(_Iterator_base_aux* iterator)
	{
		int result = (*(int*)iterator != 0) ? 1 : 0;
		return result != 0;
	}

	/// <summary>
	/// Placement form: the size is ignored and _Where is returned as is. The matching delete below
	/// does nothing.
	/// </summary>
	internal unsafe static void* @new(uint size, void* _Where)
	{
		void* result = _Where;
		return result;
	}

	internal unsafe static void delete(void* _Where, void* place)
	{
	}

	internal static double pow(double _X, int _Y)
	{
		// An integer exponent goes to _Pow_int instead of the double-exponent pow.
		double result = _Pow_int(_X, _Y);
		return result;
	}

	/// <summary>
	/// A CompX is 16 bytes: the real part is at offset 0 and the imaginary part at offset 8. The
	/// overloads fill zero, real-only or both parts.
	/// </summary>
	internal unsafe static CompX* InitCompX(CompX* value)
	{
		*(double*)value = 0.0;
		*(double*)&((byte*)value)[8] = 0.0;
		return value;
	}

	internal unsafe static CompX* InitCompX(CompX* value, double d)
	{
		*(double*)value = d;
		*(double*)&((byte*)value)[8] = 0.0;
		return value;
	}

	internal unsafe static CompX* InitCompX(CompX* value, double _Re, double _Im)
	{
		*(double*)value = _Re;
		*(double*)&((byte*)value)[8] = _Im;
		return value;
	}

	internal unsafe static void SetCompX(CompX* A, double B, double C)
	{
		*(double*)A = B;
		*(double*)&((byte*)A)[8] = C;
	}

	internal unsafe static double ModulusOf(CompX* A)
	{
		// Modulus is sqrt(re² + im²); for example, 3 + 4i gives 5.
		double result = sqrt(*(double*)A * *(double*)A + *(double*)&((byte*)A)[8] * *(double*)&((byte*)A)[8]);
		return result;
	}

	internal unsafe static void Resize(FUC* T, int W)
	{
		// The old buffer is freed and a fresh W-byte block is taken from malloc, so the old
		// contents are not kept and the new ones are uninitialized.
		T->nx = W;
		free(T->pix);
		byte* ptr = (byte*)malloc((uint)W);
		T->pix = ptr;
	}

	internal unsafe static void Resize(FI* T, int W)
	{
		T->nx = W;
		free(T->pix);
		int count = W;
		// 1073741823 is the largest count whose size (×4) fits in 32 unsigned bits; a larger or
		// negative W asks for -1 bytes, which becomes uint.MaxValue as an unsigned size. For
		// example, W = 10 asks for 40 bytes.
		int size = (((uint)count <= 1073741823u) ? (count * 4) : (-1));
		int* ptr = (int*)malloc((uint)size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(FF* T, int W)
	{
		T->nx = W;
		free(T->pix);
		int count = W;
		int size = (((uint)count <= 1073741823u) ? (count * 4) : (-1));
		float* ptr = (float*)malloc((uint)size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(FD* T, int W)
	{
		T->nx = W;
		free(T->pix);
		int count = W;
		// The same guard for 8-byte elements: 536870911 × 8 = 4294967288 still fits in 32 unsigned
		// bits.
		int size = (((uint)count <= 536870911u) ? (count * 8) : (-1));
		double* ptr = (double*)malloc((uint)size);
		T->pix = ptr;
	}

	internal unsafe static int GetFormat(FD* A)
	{
		// Each buffer type returns a fixed code: 1D types use the 100s and 2D types use the 200s.
		return 100;
	}

	internal unsafe static int GetFormat(FUC* A)
	{
		return 101;
	}

	internal unsafe static int GetFormat(FI* A)
	{
		return 102;
	}

	internal unsafe static int GetFormat(V1D_x64* A)
	{
		return 103;
	}

	/// <summary>
	/// Out-of-range values clamp to the float limits instead of becoming infinity; for example,
	/// 1e300 gives float.MaxValue and -1e300 gives float.MinValue. NaN passes through unchanged.
	/// </summary>
	internal static float DoubletoFloat(double dValue)
	{
		float result;
		if (float.IsPositiveInfinity(Convert.ToSingle(dValue)))
		{
			result = float.MaxValue;
		}
		else if (float.IsNegativeInfinity(Convert.ToSingle(dValue)))
		{
			result = float.MinValue;
		}
		else
		{
			result = Convert.ToSingle(dValue);
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FDtoFUC(FD* I, FUC* R)
	{
		int iDimX = I->nx;
		Resize(R, iDimX);
		double max = -double.MaxValue;
		double min = double.MaxValue;
		// A single pass finds both extremes. With no elements, max stays below min and the stretch
		// loop below writes nothing.
		for (int i = 0; i < iDimX; i++)
		{
			if (*At(I, i) > max)
			{
				max = *At(I, i);
			}
			if (*At(I, i) < min)
			{
				min = *At(I, i);
			}
		}
		// Min–max stretch to 0–255. Example: inputs 10 to 60 give a scale of 5.1, so 35 maps to
		// 127.5 and is stored as 127 after truncation. Equal elements keep a scale of 0 and give 0.
		double scale = (max != min) ? 255.0 / (max - min) : 0.0;
		// Truncation comes from the uint cast, and the byte is written through an sbyte view, so a
		// result of 255 is stored as byte 255.
		for (int i = 0; i < iDimX; i++)
		{
			*(sbyte*)At(R, i) = (sbyte)((int)(uint)(scale * (*At(I, i) - min)) & 0xFF);
		}
		return true;
	}

	internal unsafe static void Resize(F2UC* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		// Unlike the 1D Resize, this frees the old buffer only when it is non-null. The contents
		// of the new buffer are uninitialized.
		SetWidth(T, W);
		// The old buffer is freed only when one exists.
		if (T->pix != null)
		{
			free(T->pix);
		}
		byte* ptr = (byte*)malloc((uint)(W * H));
		T->pix = ptr;
	}

	internal unsafe static void Resize(F2I* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		SetWidth(T, W);
		if (T->pix != null)
		{
			free(T->pix);
		}
		// W * H is multiplied as int before the cast. The byte guard then works as in the 1D
		// version: 1073741823 elements × 4 is the most that fits in a uint.
		uint count = (uint)(W * H);
		uint size = ((count <= 1073741823u) ? (count * 4u) : uint.MaxValue);
		int* ptr = (int*)malloc(size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(F2F* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		SetWidth(T, W);
		if (T->pix != null)
		{
			free(T->pix);
		}
		uint count = (uint)(W * H);
		uint size = ((count <= 1073741823u) ? (count * 4u) : uint.MaxValue);
		float* ptr = (float*)malloc(size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(F2D* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		SetWidth(T, W);
		if (T->pix != null)
		{
			free(T->pix);
		}
		uint count = (uint)(W * H);
		// 536870911 × 8 is the largest double buffer size that fits in a uint.
		uint size = ((count <= 536870911u) ? (count * 8u) : uint.MaxValue);
		double* ptr = (double*)malloc(size);
		T->pix = ptr;
	}

	internal unsafe static int GetFormat(F2UC* A)
	{
		return 200;
	}

	internal unsafe static int GetFormat(F2I* A)
	{
		return 201;
	}

	internal unsafe static int GetFormat(F2F* A)
	{
		return 202;
	}

	internal unsafe static int GetFormat(F2D* A)
	{
		return 203;
	}

	internal unsafe static int GetFormat(F2CX* A)
	{
		return 204;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2UCToF2I(F2UC* I, F2I* R)
	{
		bool result = true;
		// Byte values 0–255 widen exactly into int. This method, F2UCToF2D and F2UCtoF2F copy each
		// element with no scaling.
		int count = I->nx * I->ny;
		Resize(R, I->nx, I->ny);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *At(I, i);
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2UCToF2D(F2UC* I, F2D* R)
	{
		bool result = true;
		int count = I->nx * I->ny;
		Resize(R, I->nx, I->ny);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *At(I, i);
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2UCToF2CX(F2UC* I, F2CX* R)
	{
		bool result = true;
		int count = I->nx * I->ny;
		Resize(R, I->nx, I->ny);
		for (int i = 0; i < count; i++)
		{
			// The imaginary part is set to 0, so each complex element carries just the byte value.
			SetCompX(At(R, i), *At(I, i), 0.0);
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2DtoF2UC(F2D* I, F2UC* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		double max = -double.MaxValue;
		double min = double.MaxValue;
		for (int i = 0; i < count; i++)
		{
			if (*At(I, i) > max)
			{
				max = *At(I, i);
			}
			if (*At(I, i) < min)
			{
				min = *At(I, i);
			}
		}
		// The stretch works as in FDtoFUC. For example, inputs from -1.0 to 1.0 give a scale of
		// 127.5, so 0.0 maps to 127.5 and is stored as 127.
		double scale = (max != min) ? 255.0 / (max - min) : 0.0;
		for (int i = 0; i < count; i++)
		{
			*(sbyte*)At(R, i) = (sbyte)((int)(uint)(scale * (*At(I, i) - min)) & 0xFF);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2DtoF2I(F2D* I, F2I* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		double value;
		// Values are clamped to the int range and then truncated toward zero; for example, 3.9
		// gives 3, -3.9 gives -3, and 1e12 gives int.MaxValue.
		for (int i = 0; i < count; i++)
		{
			value = *At(I, i);
			if (value > int.MaxValue)
			{
				value = int.MaxValue;
			}
			if (value < int.MinValue)
			{
				value = int.MinValue;
			}
			*At(R, i) = (int)value;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2FtoF2I(F2F* I, F2I* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		float value;
		for (int i = 0; i < count; i++)
		{
			value = *At(I, i);
			// 2.1474836E+09f is the float nearest int.MaxValue, which is 2147483648, one above it.
			// Math.Min brings that back to 2147483647.0 before the cast. For example, 3e9f clamps
			// to 2147483648f and then stores int.MaxValue.
			if (value > 2.1474836E+09f)
			{
				value = 2.1474836E+09f;
			}
			if (value < -2.1474836E+09f)
			{
				value = -2.1474836E+09f;
			}
			*At(R, i) = (int)Math.Min(value, 2147483647.0);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2FtoF2UC(F2F* I, F2UC* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		float max = -float.MaxValue;
		float min = float.MaxValue;
		for (int i = 0; i < count; i++)
		{
			if ((double)(*At(I, i)) > (double)max)
			{
				max = *At(I, i);
			}
			if ((double)(*At(I, i)) < (double)min)
			{
				min = *At(I, i);
			}
		}
		// The extremes and the scale are worked out in double, and the scale is then narrowed to
		// float. For example, a range of 0 to 510 gives a scale of 0.5.
		float scale = (max != min) ? (float)(255.0 / ((double)max - (double)min)) : 0.0f;
		for (int i = 0; i < count; i++)
		{
			*(sbyte*)At(R, i) = (sbyte)((int)(uint)(scale * ((double)(*At(I, i)) - (double)min)) & 0xFF);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2FtoF2D(F2F* I, F2D* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		// Float to double widens exactly, so no value changes.
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *At(I, i);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2DToF2CX(F2D* I, F2CX* R)
	{
		int count = I->nx * I->ny;
		Resize(R, I->nx, I->ny);
		for (int i = 0; i < count; i++)
		{
			SetCompX(At(R, i), *At(I, i), 0.0);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2DtoF2F(F2D* I, F2F* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = DoubletoFloat(*At(I, i));
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2ItoF2UC(F2I* I, F2UC* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		// min and max start at the opposite ends of the int range. For example, inputs from -100
		// to 100 give a scale of 1.275, so 0 maps to 127.5 and is stored as 127.
		double max = int.MinValue;
		double min = int.MaxValue;
		for (int i = 0; i < count; i++)
		{
			if (*At(I, i) > max)
			{
				max = *At(I, i);
			}
			if (*At(I, i) < min)
			{
				min = *At(I, i);
			}
		}
		double scale = 0.0;
		if (max != min)
		{
			scale = 255.0 / (max - min);
		}
		for (int i = 0; i < count; i++)
		{
			*(sbyte*)At(R, i) = (sbyte)((int)(uint)(scale * (*At(I, i) - min)) & 0xFF);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2ItoF2D(F2I* I, F2D* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *At(I, i);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2ItoF2F(F2I* I, F2F* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		// Int to float rounds once the magnitude passes 2^24; for example, 16777217 becomes
		// 16777216.
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *At(I, i);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2UCtoF2F(F2UC* I, F2F* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *At(I, i);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetRe(F2CX* I, F2D* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *(double*)At(I, i);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetIm(F2CX* I, F2D* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = *(double*)&((byte*)At(I, i))[8];
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetMod(F2CX* I, F2D* R)
	{
		int iDimX = I->nx;
		int iDimY = I->ny;
		int count = iDimX * iDimY;
		Resize(R, iDimX, iDimY);
		for (int i = 0; i < count; i++)
		{
			*At(R, i) = ModulusOf(At(I, i));
		}
		return true;
	}
}
