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
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool tl()
	{
		return mz;
	}

	internal static void to()
	{
		mq = 0;
	}

	internal static void tp()
	{
		mg = 0;
	}

	internal static void tq()
	{
		ml = false;
	}

	internal static void tr()
	{
		mt = d.Progress.State.Uninitialized;
	}

	internal static void ts()
	{
		mo = d.Progress.State.Uninitialized;
	}

	internal static void tt()
	{
		mw = d.Progress.State.Uninitialized;
	}

	internal static void tu()
	{
		mj = d.Progress.State.Uninitialized;
	}

	internal unsafe static void tx(d.LanguageSupport* support)
	{
		un((g*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		tn();
	}

	[DebuggerStepThrough]
	internal unsafe static void ub(d.LanguageSupport* support)
	{
		un((g*)support, "The C++ module failed to load during registration for the unload events.\n");
		cdl(new EventHandler(ug));
	}

	internal static void ud()
	{
		_app_exit_callback();
	}

	internal unsafe static int ue(void* cookie)
	{
		_exit_callback();
		my = false;
		// _cexit runs only when nj is set, and the startup state is reset with it so that a later
		// load starts from uninitialized.
		if (nj)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nj = false;
		}
		na = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void ug(object source, EventArgs arguments)
	{
		// mq must be non-zero, and the exchange on mg lets only the first caller in; a second
		// firing of the unload or exit event does nothing.
		if (mq != 0 && Interlocked.Exchange(ref mg, 1) == 0)
		{
			// The count is read before the callback runs, so only the last caller runs uf after
			// its own exit callbacks.
			bool isLast = Interlocked.Decrement(ref nb) == 0;
			_app_exit_callback();
			if (isLast)
			{
				uf();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void uh(d.LanguageSupport* support, Exception innerException)
	{
		try
		{
			bool isLast = Interlocked.Decrement(ref nb) == 0;
			ud();
			if (isLast)
			{
				uf();
			}
		}
		catch (Exception ex)
		{
			cdk(innerException, ex);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void ui(d.LanguageSupport* support)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The text stored in the holder is what cdi reports if any later step throws, so each
			// stage sets its message before doing its work.
			un((g*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The empty try with the work in finally keeps a thread abort from landing between
				// the increment of nb and the setting of flag, so the catch undoes the count only
				// if it was really taken.
				Interlocked.Increment(ref nb);
				flag = true;
			}
			uc(support);
		}
		catch (Exception ex)
		{
			// uh is called only when nb was raised, so a failure before the increment never pulls
			// the shared count below its true value.
			if (flag)
			{
				uh(support, ex);
			}
			cdi(uo((g*)support), ex);
		}
	}

	internal unsafe static d.LanguageSupport* uj(d.LanguageSupport* support)
	{
		ul((g*)support);
		return support;
	}

	internal unsafe static void uk(d.LanguageSupport* support)
	{
		um((g*)support);
	}

	[DebuggerStepThrough]
	internal unsafe static g* ul(g* holder)
	{
		// The holder's first 4 bytes hold a GCHandle stored as an int, so this layout assumes
		// 4-byte pointers. The handle starts with no target, and un fills it later.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(null);
		*(int*)holder = (int)ptr.ToPointer();
		return holder;
	}

	[DebuggerStepThrough]
	internal unsafe static void um(g* holder)
	{
		IntPtr value = new IntPtr(*(int*)holder);
		GCHandle gCHandle = (GCHandle)value;
		// The handle is freed before the slot is zeroed, and a zeroed slot no longer refers to any
		// handle.
		gCHandle.Free();
		*(int*)holder = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static g* un(g* holder, string ex)
	{
		IntPtr value = new IntPtr(*(int*)holder);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Target = ex;
		return holder;
	}

	internal unsafe static string uo(g* holder)
	{
		IntPtr value = new IntPtr(*(int*)holder);
		GCHandle gCHandle = (GCHandle)value;
		return (string)gCHandle.Target;
	}

	[SpecialName]
	internal unsafe static _Container_base_aux* us(_Container_base_aux* _Left, _Container_base_aux* _Right)
	{
		return _Left;
	}

	internal unsafe static sbyte* uu(logic_error* error)
	{
		// The message pointer is taken from 12 bytes into the error object.
		sbyte* result = cdq((ak*)&((byte*)error)[12]);
		return result;
	}

	internal unsafe static sbyte* uz(runtime_error* error)
	{
		return cdq((ak*)&((byte*)error)[12]);
	}

	internal unsafe static void _AtModuleExit_m(delegate*<void> pf)
	{
		// Any non-zero result from the registration ends the process, so there is no way to
		// continue without the cleanup hook.
		if (_atexit_m_appdomain(pf) != 0)
		{
			abort();
		}
	}

	internal unsafe static _Fac_node* vh(_Fac_node* node, _Fac_node* _Nextarg, locale.facet* _Facptrarg)
	{
		*(int*)node = (int)_Nextarg;
		*(int*)&((byte*)node)[4] = (int)_Facptrarg;
		return node;
	}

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
				cds(dwFlags);
				flag = true;
			}
			while (pi != null)
			{
				_Fac_node* node = pi;
				// The head moves to the next node before the current one is deleted, because the
				// delete frees the memory the next pointer is read from.
				pi = (_Fac_node*)*(int*)pi;
				vj(node, 1u);
			}
		}
		finally
		{
			if (flag)
			{
				// cdt runs only when cds did, so the two calls stay paired even if the cds finally
				// was never reached.
				cdt(dwFlags);
			}
		}
	}

	internal unsafe static void* vj(_Fac_node* node, uint flags)
	{
		vi(node);
		if ((flags & 1u) != 0)
		{
			delete((void*)node);
		}
		return (void*)node;
	}

	internal unsafe static void vk(locale.facet* facet)
	{
		// _Fac_tidy_m is registered only when the list is empty, which is the first time a facet
		// is added after start-up or after a cleanup.
		if (pi == null)
		{
			_AtModuleExit_m((delegate*<void>)(&_Fac_tidy_m));
		}
		// Node layout is 8 bytes: the next pointer at offset 0 and the facet pointer at offset 4.
		// Each new node goes on the head of pi.
		_Fac_node* ptr = (_Fac_node*)@new(8u);
		bool flag = false;
		_Fac_node* result;
		try
		{
			if (ptr != null)
			{
				*(int*)ptr = (int)pi;
				*(int*)&((byte*)ptr)[4] = (int)facet;
				result = ptr;
			}
			else
			{
				result = null;
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr);
			}
		}
		pi = result;
	}

	[SpecialName]
	internal unsafe static bf* vl(bf* _Left, bf* _Right)
	{
		return _Left;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType vn()
	{
		if (qx != null)
		{
			IntPtr value = new IntPtr(qx);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal unsafe static void vo(object obj)
	{
		qx = null;
		vp(obj);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool vs()
	{
		int result;
		if (vq() != null)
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
	internal unsafe static void vt()
	{
		if (!vs())
		{
			// When no lock object exists, a new one is made and the count restarts at 0, so the
			// first vt leaves qy at 1.
			object pthis = new object();
			qx = null;
			vp(pthis);
			qy = 0;
		}
		qy++;
	}

	[DebuggerStepThrough]
	internal static void vu()
	{
		qy--;
		// vr runs only when the last holder releases its count.
		if (qy == 0)
		{
			vr();
		}
	}

	[DebuggerStepThrough]
	internal static void vv()
	{
		Monitor.Enter(vq());
	}

	[DebuggerStepThrough]
	internal static void vw()
	{
		Monitor.Exit(vq());
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool vx()
	{
		// The lock is entered only if the lock object exists. The result tells the caller whether
		// a matching vy is owed.
		bool result = false;
		if (vs())
		{
			Monitor.Enter(vq());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool vy()
	{
		bool result = false;
		if (vs())
		{
			Monitor.Exit(vq());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool vz()
	{
		vt();
		return vs();
	}

	[DebuggerStepThrough]
	internal static void wa()
	{
		qy--;
		if (qy == 0)
		{
			vr();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (vz() == flag)
		{
			// 128 bytes give 32 slots of 4-byte function pointers. Begin and end start equal,
			// which means the list is empty, and the capacity is set to 32.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			qv = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			qw = qv;
			qu = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (vz() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// This returns 1 even when vz reports no lock object.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle wb()
	{
		return typeof(d.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> wc(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = wb();
		// The pointer value is really a metadata token, and it is resolved against this module
		// only.
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	internal unsafe static _Aux_cont* wd(_Aux_cont* aux, _Container_base_aux* _Pcont)
	{
		*(int*)aux = (int)_Pcont;
		return aux;
	}

	internal unsafe static _Container_base_aux* we(_Aux_cont* aux)
	{
		_Container_base_aux* result = (_Container_base_aux*)*(int*)aux;
		return result;
	}

	internal unsafe static _Container_base_aux* us(_Container_base_aux* _Left)
	{
		return _Left;
	}

	internal unsafe static void wf(_Container_base_aux* _Left, _Container_base_aux* _Right)
	{
		bca((_Aux_cont**)_Left, (_Aux_cont**)_Right);
		bcb(*(int*)_Left, *(int*)_Right);
	}

	internal unsafe static void wg(_Container_base_aux* _Left)
	{
	}

	internal unsafe static _Iterator_base_aux* wh(_Iterator_base_aux* iterator)
	{
		*(int*)iterator = 0;
		return iterator;
	}

	internal unsafe static void wi(_Iterator_base_aux* iterator, _Container_base_aux* _Pcont)
	{
		*(int*)iterator = *(int*)_Pcont;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool wk(_Iterator_base_aux* _Left, _Iterator_base_aux* _Other)
	{
		int result = (*(int*)_Left == *(int*)_Other) ? 1 : 0;
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool wl(_Iterator_base_aux* iterator)
	{
		// A zero first field means the iterator refers to no container.
		int result = (*(int*)iterator != 0) ? 1 : 0;
		return result != 0;
	}

	/// <summary>
	/// The placement form does no allocation and returns _Where unchanged; the matching delete does
	/// nothing.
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
		double result = bcc(_X, _Y);
		return result;
	}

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

	/// <summary>
	/// CompX layout: the real part is at offset 0 and the imaginary part at offset 8.
	/// </summary>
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

	/// <summary>
	/// Modulus sqrt(re² + im²): for example, 3 + 4i gives 5.
	/// </summary>
	internal unsafe static double ModulusOf(CompX* A)
	{
		double result = sqrt(*(double*)A * *(double*)A + *(double*)&((byte*)A)[8] * *(double*)&((byte*)A)[8]);
		return result;
	}

	internal unsafe static void Resize(FUC* T, int W)
	{
		T->nx = W;
		// The old buffer is freed before the new one is allocated, so earlier contents are never
		// kept.
		cdr(T->pix);
		byte* ptr = (byte*)cea((uint)W);
		T->pix = ptr;
	}

	internal unsafe static void Resize(FI* T, int W)
	{
		T->nx = W;
		cdr(T->pix);
		int count = W;
		// The guard keeps count * 4 within 32 bits. A larger count asks for 0xFFFFFFFF bytes
		// instead of wrapping; for example, 1073741824 * 4 would wrap to 0.
		int size = (((uint)count <= 1073741823u) ? (count * 4) : (-1));
		int* ptr = (int*)cea((uint)size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(FF* T, int W)
	{
		T->nx = W;
		cdr(T->pix);
		int count = W;
		int size = (((uint)count <= 1073741823u) ? (count * 4) : (-1));
		float* ptr = (float*)cea((uint)size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(FD* T, int W)
	{
		T->nx = W;
		cdr(T->pix);
		int count = W;
		// The limit is lower here because each element is 8 bytes: 536870911 * 8 still fits in 32
		// bits.
		int size = (((uint)count <= 536870911u) ? (count * 8) : (-1));
		double* ptr = (double*)cea((uint)size);
		T->pix = ptr;
	}

	/// <summary>
	/// Format codes: 1xx is for one-dimensional buffers and 2xx for two-dimensional ones. The last
	/// digit does not match across the series (double is 100 here but 203 in 2D), so compare
	/// against the exact values.
	/// </summary>
	internal unsafe static int GetFormat(FD* A)
	{
		int result = 100;
		return result;
	}

	internal unsafe static int GetFormat(FUC* A)
	{
		int result = 101;
		return result;
	}

	internal unsafe static int GetFormat(FI* A)
	{
		int result = 102;
		return result;
	}

	internal unsafe static int GetFormat(V1D_x64* A)
	{
		int result = 103;
		return result;
	}

	internal static float DoubletoFloat(double dValue)
	{
		float result;
		// Doubles beyond float range become ±float.MaxValue instead of infinity; for example,
		// 1e300 gives 3.4028235e38. NaN passes through unchanged.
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
		// With zero elements neither loop runs, nothing is written and the result is still true.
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
		SetWidth(T, W);
		// The old buffer is freed only when one exists.
		if (T->pix != null)
		{
			cdr(T->pix);
		}
		byte* ptr = (byte*)cea((uint)(W * H));
		T->pix = ptr;
	}

	internal unsafe static void Resize(F2I* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		SetWidth(T, W);
		if (T->pix != null)
		{
			cdr(T->pix);
		}
		uint count = (uint)(W * H);
		// Example: 640 x 480 gives 307200 elements, which is 1228800 bytes.
		uint size = ((count <= 1073741823u) ? (count * 4u) : uint.MaxValue);
		int* ptr = (int*)cea(size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(F2F* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		SetWidth(T, W);
		if (T->pix != null)
		{
			cdr(T->pix);
		}
		uint count = (uint)(W * H);
		uint size = ((count <= 1073741823u) ? (count * 4u) : uint.MaxValue);
		float* ptr = (float*)cea(size);
		T->pix = ptr;
	}

	internal unsafe static void Resize(F2D* T, int W, int H)
	{
		T->nx = W;
		T->ny = H;
		SetWidth(T, W);
		if (T->pix != null)
		{
			cdr(T->pix);
		}
		uint count = (uint)(W * H);
		uint size = ((count <= 536870911u) ? (count * 8u) : uint.MaxValue);
		double* ptr = (double*)cea(size);
		T->pix = ptr;
	}

	internal unsafe static int GetFormat(F2UC* A)
	{
		int result = 200;
		return result;
	}

	internal unsafe static int GetFormat(F2I* A)
	{
		int result = 201;
		return result;
	}

	internal unsafe static int GetFormat(F2F* A)
	{
		int result = 202;
		return result;
	}

	internal unsafe static int GetFormat(F2D* A)
	{
		int result = 203;
		return result;
	}

	internal unsafe static int GetFormat(F2CX* A)
	{
		int result = 204;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool F2UCToF2I(F2UC* I, F2I* R)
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
			// Pixels become complex values with a zero imaginary part.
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
		for (int i = 0; i < count; i++)
		{
			value = *At(I, i);
			// Values are clamped to the int range before the cast, and the cast truncates toward
			// zero: 3e9 becomes 2147483647 and -2.7 becomes -2.
			if (value > 2147483647.0)
			{
				value = 2147483647.0;
			}
			if (value < -2147483648.0)
			{
				value = -2147483648.0;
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
			// The comparisons are made in double, as in the double versions.
			if ((double)(*At(I, i)) > (double)max)
			{
				max = *At(I, i);
			}
			if ((double)(*At(I, i)) < (double)min)
			{
				min = *At(I, i);
			}
		}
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
		// The starting bounds are the int limits, so any int element replaces them.
		double max = -2147483648.0;
		double min = 2147483647.0;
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
		// A uniform image keeps a scale of 0, so every output pixel becomes 0.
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
