/*
 * Connects native reactor objects, COM interface pointers and managed wrapper objects through
 * small static helpers, each of which works on the first 8 bytes of a native struct. Managed
 * objects such as Application, Document, DocumentCollection, MenuItem and ContextMenuExtension sit
 * behind GCHandles whose address is kept in that slot. An Init helper allocates the handle, Assign
 * changes its Target, a getter casts the Target back, and Free releases the handle and zeroes the
 * slot. Reactor pointers are reference counted: Release drops a reference through gcrxRelease, and
 * Detach hands the pointer out untouched. The remaining helpers cover a node tree with 48-byte
 * nodes keyed by unsigned 32-bit values, COM VARIANT clearing, error raising and a size-checked
 * byte copy.
 */
using ATL;
using NordaRia.ApplicationServices;
using NordaRia.Windows;
using std;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Hands the stored reactor pointer to the caller and zeroes the slot without calling
    /// gcrxRelease, so the caller now owns that reference and a later Release on this slot does
    /// nothing.
    /// </summary>
    internal unsafe static CApplicationReactorImpl* DetachApplicationReactor(dl* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (CApplicationReactorImpl*)num;
    }

    /// <summary>
    /// Drops the held reference through gcrxRelease and then zeroes the slot, so a second call
    /// releases nothing. An empty slot is left as it is.
    /// </summary>
    internal unsafe static void ReleaseApplicationReactor(dl* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxRelease(num);
            *(long*)self = 0L;
        }
    }

    /// <summary>
    /// Returns the interface pointer and clears the slot without releasing it, so the reference
    /// passes to the caller.
    /// </summary>
    internal unsafe static IGcadPreferences* DetachGcadPreferences(dn* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (IGcadPreferences*)num;
    }

    /// <summary>
    /// Only a zero argument is accepted. The slot is set to zero before the check, and any nonzero
    /// value sends the fixed error code to _com_issue_error.
    /// </summary>
    internal unsafe static dn* InitGcadPreferencesPointer(dn* self, int @null)
    {
        *(long*)self = 0L;
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }
        return self;
    }

    internal unsafe static IGcadMenuGroups* DetachGcadMenuGroups(dp* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (IGcadMenuGroups*)num;
    }

    internal unsafe static dp* InitGcadMenuGroupsPointer(dp* self, int @null)
    {
        *(long*)self = 0L;
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }
        return self;
    }

    internal unsafe static IGcadMenuBar* DetachGcadMenuBar(dq* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (IGcadMenuBar*)num;
    }

    internal unsafe static dq* InitGcadMenuBarPointer(dq* self, int @null)
    {
        *(long*)self = 0L;
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }
        return self;
    }

    /// <summary>
    /// Reads the held interface pointer and reports the fixed error code through _com_issue_error
    /// when the slot is zero, so a caller never gets a zero pointer back without that call.
    /// </summary>
    internal unsafe static IGcadApplication* GetGcadApplication(dr* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0UL)
        {
            _com_issue_error(-2147467261);
        }
        return (IGcadApplication*)num;
    }

    internal unsafe static dr* InitGcadApplicationPointer(dr* self, int @null)
    {
        *(long*)self = 0L;
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }
        return self;
    }

    /// <summary>
    /// Copies the Application held by other into this slot's existing GCHandle by changing its
    /// Target. No handle is allocated here, so self must already hold one, for example from
    /// InitApplicationHandle.
    /// </summary>
    internal unsafe static dj* AssignApplication(dj* self, dj* other)
    {
        Application application = Module1.GetApplication(other);
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Target = application;
        return self;
    }

    /// <summary>
    /// Frees the GCHandle and zeroes the slot so the Application can be collected. The slot must
    /// hold a live handle, and each handle may be freed only once.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeApplicationHandle(dj* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        *(long*)self = 0L;
    }

    /// <summary>
    /// Copy initialization allocates a second, independent GCHandle to the same Target, so the
    /// source and the copy each need their own Free call.
    /// </summary>
    [SpecialName]
    internal unsafe static dj* InitApplicationHandle(dj* self, dj* other)
    {
        IntPtr value = new IntPtr(*(long*)other);
        IntPtr intPtr;
        GCHandle gchandle = (GCHandle)value;
        intPtr = (IntPtr)GCHandle.Alloc(gchandle.Target);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    /// <summary>
    /// GCHandle.Alloc(object) makes a strong handle, which keeps t reachable until
    /// FreeApplicationHandle frees it.
    /// </summary>
    internal unsafe static dj* InitApplicationHandle(dj* self, Application t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    /// <summary>
    /// Same free-and-zero rule as FreeApplicationHandle, applied to the DropTarget handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeDropTargetHandle(dk* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        *(long*)self = 0L;
    }

    /// <summary>
    /// Allocates a separate handle to the same DropTarget, which must be freed on its own.
    /// </summary>
    [SpecialName]
    internal unsafe static dk* InitDropTargetHandle(dk* self, dk* other)
    {
        IntPtr value = new IntPtr(*(long*)other);
        IntPtr intPtr;
        GCHandle gchandle = (GCHandle)value;
        intPtr = (IntPtr)GCHandle.Alloc(gchandle.Target);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    internal unsafe static dk* InitDropTargetHandle(dk* self, DropTarget t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    /// <summary>
    /// Allocates a separate handle to the same ContextMenuExtension, so both slots need
    /// FreeContextMenuExtensionHandle.
    /// </summary>
    [SpecialName]
    internal unsafe static dw* InitContextMenuExtensionHandle(dw* self, dw* other)
    {
        IntPtr value = new IntPtr(*(long*)other);
        IntPtr intPtr;
        GCHandle gchandle = (GCHandle)value;
        intPtr = (IntPtr)GCHandle.Alloc(gchandle.Target);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    /// <summary>
    /// Same steps as ReleaseApplicationReactor: one gcrxRelease on a nonzero pointer, then the slot
    /// is zeroed.
    /// </summary>
    internal unsafe static void ReleaseApplicationReactorAlt(dl* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxRelease(num);
            *(long*)self = 0L;
        }
    }

    /// <summary>
    /// Passes the whole assignment to gfr with the slot and the new reactor, and returns self so
    /// calls can be chained.
    /// </summary>
    internal unsafe static dl* AssignApplicationReactor(dl* self, CApplicationReactorImpl* pObject, GcRxObjMod modifier)
    {
        gfr((GcBaseObjectPtr*)self, (GcRxObject*)pObject);
        return self;
    }

    /// <summary>
    /// Casts the handle's Target back to Application. A null Target gives null, and a Target of
    /// another type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Application GetApplication(dj* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (Application)gchandle.Target;
    }

    /// <summary>
    /// Passes the reactor to gih as a GcRxObject. The GcRxEventReactor, GcEditorReactor and
    /// GcApDocManagerReactor overloads do the same.
    /// </summary>
    internal unsafe static void DestroyReactor(GcEditorReactorEx* self)
    {
        gih((GcRxObject*)self);
    }

    /// <summary>
    /// Allocates a handle whose Target is null, which gives AssignApplication a handle it can later
    /// point at a real Application.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static dj* InitApplicationHandle(dj* self)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    [SpecialName]
    internal unsafe static dv* InitMenuItemHandle(dv* self, dv* other)
    {
        IntPtr value = new IntPtr(*(long*)other);
        IntPtr intPtr;
        GCHandle gchandle = (GCHandle)value;
        intPtr = (IntPtr)GCHandle.Alloc(gchandle.Target);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    /// <summary>
    /// Empty callback: the notification is accepted and nothing happens. The other OnEditorReactor
    /// and OnEventReactor defaults below behave the same way.
    /// </summary>
    internal unsafe static void OnEditorReactorExDefault(GcEditorReactorEx* self)
    {
    }

    internal unsafe static void OnEditorReactorExDefaultAlt(GcEditorReactorEx* self)
    {
    }

    internal unsafe static void DestroyReactor(GcRxEventReactor* self)
    {
        gih((GcRxObject*)self);
    }

    internal unsafe static void DestroyReactor(GcEditorReactor* self)
    {
        gih((GcRxObject*)self);
    }

    internal unsafe static void OnEventReactorDefault(GcRxEventReactor* self, GcDbDatabase* database, char* name)
    {
    }

    internal unsafe static void OnEventReactorDefaultAlt(GcRxEventReactor* self, GcDbDatabase* database, char* name)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, char* name)
    {
    }

    internal unsafe static void OnEditorReactorDefaultAlt(GcEditorReactor* self, char* name)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, GcDbDatabase* database, CGdUiPathname* pathname)
    {
    }

    internal unsafe static void OnEditorReactorDefaultAlt(GcEditorReactor* self, GcDbDatabase* database, CGdUiPathname* pathname)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, char* name, int value)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, int first, int second)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, char* first, char* second)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, long value)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, GcDbDatabase* database, hl* data)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, int value)
    {
    }

    internal unsafe static void OnEditorReactorDefaultAlt(GcEditorReactor* self, int value)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self, GcDbDatabase* database)
    {
    }

    internal unsafe static void OnEditorReactorDefaultAlt(GcEditorReactor* self, GcDbDatabase* database)
    {
    }

    internal unsafe static void ecj(GcEditorReactor* self, GcDbDatabase* database)
    {
    }

    internal unsafe static void OnEditorReactorDefault(GcEditorReactor* self)
    {
    }

    internal unsafe static void ecl(GcEditorReactor* self, GcDbDatabase* database)
    {
    }

    /// <summary>
    /// Gets a character pointer from csw through gfx, then builds the string from it with gfy and
    /// returns what gfy returns.
    /// </summary>
    internal unsafe static GcString* InitGcString(GcString* self, dz* csw)
    {
        char* ptr = gfx((hb*)csw);
        return gfy(self, ptr);
    }

    /// <summary>
    /// The character buffer pointer is stored in the first 8 bytes of the string object.
    /// GetCharsConst reads the same slot.
    /// </summary>
    internal unsafe static char* GetChars(GcString* self)
    {
        return (char*)(*(long*)self);
    }

    internal unsafe static char* GetCharsConst(GcString* self)
    {
        return (char*)(*(long*)self);
    }

    /// <summary>
    /// Returns inPtr typed as GcEditor only when it is non-null and ggq accepts it against the
    /// value from ggp. Otherwise it returns null, so a failed check gives null instead of an
    /// exception.
    /// </summary>
    internal unsafe static GcEditor* CastEditor(GcRxObject* inPtr)
    {
        GcEditor* ptr;
        if (inPtr != null && ggq(inPtr, ggp()))
        {
            ptr = (GcEditor*)inPtr;
        }
        else
        {
            ptr = null;
        }
        return ptr;
    }

    internal unsafe static CHcSystem* gSys()
    {
        return gig();
    }

    internal unsafe static void OnCustomizationModeOff(CApplicationReactorImpl* self)
    {
        // The reactor switches the customization mode off here and on in OnCustomizationModeOn.
        NordaRia.ApplicationServices.Application.OnCustomizationModeChange(false);
    }

    internal unsafe static void OnCustomizationModeOn(CApplicationReactorImpl* self)
    {
        NordaRia.ApplicationServices.Application.OnCustomizationModeChange(true);
    }

    /// <summary>
    /// Casts the handle's Target to UserConfigurationManager. A null Target gives null, and a
    /// Target of another type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static UserConfigurationManager GetUserConfigurationManager(hm* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (UserConfigurationManager)gchandle.Target;
    }

    /// <summary>
    /// Hands out the document reactor pointer and zeroes the slot without releasing it.
    /// </summary>
    internal unsafe static CDocumentReactor* DetachDocumentReactor(hu* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (CDocumentReactor*)num;
    }

    /// <summary>
    /// Releases once through gcrxRelease and zeroes the slot. An empty slot does nothing.
    /// </summary>
    internal unsafe static void ReleaseDocumentReactor(hu* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxRelease(num);
            *(long*)self = 0L;
        }
    }

    /// <summary>
    /// Same zero check as GetGcadApplication, applied to the document interface.
    /// </summary>
    internal unsafe static IGcadDocument* GetGcadDocument(hw* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0UL)
        {
            _com_issue_error(-2147467261);
        }
        return (IGcadDocument*)num;
    }

    internal unsafe static IGcadDocument* DetachGcadDocument(hw* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (IGcadDocument*)num;
    }

    internal unsafe static hw* InitGcadDocumentPointer(hw* self, void* pointer)
    {
        *(long*)self = 0L;
        return self;
    }

    /// <summary>
    /// As with the other pointer initializers, only a zero argument avoids the _com_issue_error
    /// call.
    /// </summary>
    internal unsafe static hw* InitGcadDocumentPointer(hw* self, int @null)
    {
        *(long*)self = 0L;
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }
        return self;
    }

    /// <summary>
    /// Changes the Target of this slot's existing handle to other's Document, without allocating.
    /// self must already hold a live handle.
    /// </summary>
    internal unsafe static ht* AssignDocument(ht* self, ht* other)
    {
        Document document = Module1.GetDocumentValue(other);
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Target = document;
        return self;
    }

    /// <summary>
    /// Frees the Document handle and zeroes the slot, so the slot is freed once.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeDocumentHandle(ht* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        *(long*)self = 0L;
    }

    /// <summary>
    /// Allocates a separate handle to the same Document, so each copy is freed on its own.
    /// </summary>
    [SpecialName]
    internal unsafe static ht* InitDocumentHandle(ht* self, ht* other)
    {
        IntPtr value = new IntPtr(*(long*)other);
        IntPtr intPtr;
        GCHandle gchandle = (GCHandle)value;
        intPtr = (IntPtr)GCHandle.Alloc(gchandle.Target);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    internal unsafe static ht* InitDocumentHandle(ht* self, Document t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    internal unsafe static void ReleaseDocumentReactorAlt(hu* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxRelease(num);
            *(long*)self = 0L;
        }
    }

    /// <summary>
    /// Passes the assignment to gfr and returns self.
    /// </summary>
    internal unsafe static hu* AssignDocumentReactor(hu* self, CDocumentReactor* pObject, GcRxObjMod modifier)
    {
        gfr((GcBaseObjectPtr*)self, (GcRxObject*)pObject);
        return self;
    }

    [SecuritySafeCritical]
    internal unsafe static Document GetDocumentValue(ht* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (Document)gchandle.Target;
    }

    internal unsafe static void ClearVariantOrThrow(CComVariant* self)
    {
        // A failing result turns into an exception through AtlThrow. ClearVariant returns the code
        // instead, and ClearVariantIgnoringResult discards it.
        int num = VariantClear((tagVARIANT*)self);
        if (num < 0)
        {
            Module1.AtlThrow(num);
        }
    }

    /// <summary>
    /// One specific code goes to AfxThrowMemoryException first. Every other code goes straight to
    /// AfxThrowOleException with hr unchanged.
    /// </summary>
    internal static void AtlThrow(int hr)
    {
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }

    /// <summary>
    /// The first short of a VARIANT is its type field. Setting it to zero (VT_EMPTY) before eer
    /// runs means eer starts from an empty variant, not from leftover memory.
    /// </summary>
    internal unsafe static CComVariant* InitVariant(CComVariant* self, char* lpszSrc)
    {
        *(short*)self = 0;
        eer(self, lpszSrc);
        return self;
    }

    internal unsafe static int ClearVariant(CComVariant* self)
    {
        return VariantClear((tagVARIANT*)self);
    }

    internal unsafe static void ClearVariantIgnoringResult(CComVariant* self)
    {
        VariantClear((tagVARIANT*)self);
    }

    /// <summary>
    /// Hands out the collection reactor pointer and clears the slot without a release.
    /// </summary>
    internal unsafe static DocumentCollectionReactor* DetachDocumentCollectionReactor(ip* self)
    {
        long num = *(long*)self;
        *(long*)self = 0L;
        return (DocumentCollectionReactor*)num;
    }

    /// <summary>
    /// Releases once and zeroes the slot. An empty slot is left alone.
    /// </summary>
    internal unsafe static void ReleaseDocumentCollectionReactor(ip* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxRelease(num);
            *(long*)self = 0L;
        }
    }

    /// <summary>
    /// Changes the Target of the existing DocumentCollection handle. Allocation is the job of
    /// InitDocumentCollectionHandle.
    /// </summary>
    internal unsafe static io* AssignDocumentCollection(io* self, io* other)
    {
        DocumentCollection documentCollection = Module1.GetDocumentCollectionValue(other);
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Target = documentCollection;
        return self;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. The handle must be live and freed only once.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeDocumentCollectionHandle(io* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        *(long*)self = 0L;
    }

    /// <summary>
    /// A copy gets its own handle to the same DocumentCollection.
    /// </summary>
    [SpecialName]
    internal unsafe static io* InitDocumentCollectionHandle(io* self, io* other)
    {
        IntPtr value = new IntPtr(*(long*)other);
        IntPtr intPtr;
        GCHandle gchandle = (GCHandle)value;
        intPtr = (IntPtr)GCHandle.Alloc(gchandle.Target);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    internal unsafe static io* InitDocumentCollectionHandle(io* self, DocumentCollection t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    internal unsafe static void ReleaseDocumentCollectionReactorAlt(ip* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxRelease(num);
            *(long*)self = 0L;
        }
    }

    internal unsafe static ip* AssignDocumentCollectionReactor(ip* self, DocumentCollectionReactor* pObject, GcRxObjMod modifier)
    {
        gfr((GcBaseObjectPtr*)self, (GcRxObject*)pObject);
        return self;
    }

    [SecuritySafeCritical]
    internal unsafe static DocumentCollection GetDocumentCollectionValue(io* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (DocumentCollection)gchandle.Target;
    }

    /// <summary>
    /// Allocates a handle with a null Target, ready for AssignDocumentCollection.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static io* InitDocumentCollectionHandle(io* self)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    internal unsafe static void OnDocManagerReactorDefault(GcApDocManagerReactor* self, GcApDocument* pDoc)
    {
    }

    internal unsafe static void DestroyReactor(GcApDocManagerReactor* self)
    {
        gih((GcRxObject*)self);
    }

    /// <summary>
    /// Same cast as GetDocumentCollectionValue. A wrong Target type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static DocumentCollection GetDocumentCollection(io* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (DocumentCollection)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal unsafe static Document GetDocument(ht* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (Document)gchandle.Target;
    }

    /// <summary>
    /// Adds one reference through gcrxAddRef when a reactor is held. An empty slot is skipped.
    /// </summary>
    internal unsafe static void AddRefEditorReactor(iw* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxAddRef(num);
        }
    }

    /// <summary>
    /// Passes pObject's held pointer to gfr, then adds one reference on whatever self now holds.
    /// The add is skipped when the result is zero.
    /// </summary>
    [SpecialName]
    internal unsafe static iw* AssignEditorReactor(iw* self, iw* pObject)
    {
        gfr((GcBaseObjectPtr*)self, (GcRxObject*)(*(long*)pObject));
        ulong num = (ulong)(*(long*)self);
        if (num != 0UL)
        {
            gcrxAddRef(num);
        }
        return self;
    }

    /// <summary>
    /// Returns the raw pointer without adding a reference, so the caller must not release it.
    /// </summary>
    internal unsafe static GcEditorReactor* GetEditorReactor(iw* self)
    {
        return (GcEditorReactor*)(*(long*)self);
    }

    /// <summary>
    /// Prefers a public static Create method whose return type is exactly type, called with no
    /// arguments. Without one it falls back to Activator.CreateInstance, which needs a public
    /// parameterless constructor. Invoke throws TargetParameterCountException if Create takes
    /// parameters, and GetMethod throws AmbiguousMatchException if several public static Create
    /// overloads exist.
    /// </summary>
    internal static object CreateInstance(Type type)
    {
        MethodInfo method = type.GetMethod("Create", BindingFlags.Static | BindingFlags.Public);
        if (method != null && method.ReturnType == type)
        {
            return method.Invoke(null, null);
        }
        return Activator.CreateInstance(type);
    }

    /// <summary>
    /// Two iterators differ when the node pointers in their first 8 bytes differ. The nested byte
    /// conversions only negate the equality test.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorsDiffer(de* self, de* _Right)
    {
        return (byte)(((byte)((*(long*)self == *(long*)_Right) ? 1 : 0) == 0) ? 1 : 0) != 0;
    }

    /// <summary>
    /// The stored value starts 32 bytes into a node, after the link fields at offsets 0, 8 and 16.
    /// For a node at address 0x1000 the result is 0x1020.
    /// </summary>
    internal unsafe static dt* Dereference(ds* self)
    {
        return (dt*)(*(long*)self + 32L);
    }

    /// <summary>
    /// Copies the head node pointer from the tree into the iterator's single 8-byte field.
    /// </summary>
    internal unsafe static ds* CopyHeadToIterator(du* self, ds* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    [SecuritySafeCritical]
    internal unsafe static MenuItem GetMenuItem(dv* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (MenuItem)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeMenuItemHandle(dv* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        *(long*)self = 0L;
    }

    internal unsafe static dv* InitMenuItemHandle(dv* self, MenuItem t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    [SecuritySafeCritical]
    internal unsafe static ContextMenuExtension GetContextMenuExtension(dw* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (ContextMenuExtension)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal unsafe static ContextMenuExtension GetContextMenuExtensionValue(dw* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        return (ContextMenuExtension)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeContextMenuExtensionHandle(dw* self)
    {
        IntPtr value = new IntPtr(*(long*)self);
        GCHandle gchandle = (GCHandle)value;
        gchandle.Free();
        *(long*)self = 0L;
    }

    internal unsafe static dw* InitContextMenuExtensionHandle(dw* self, ContextMenuExtension t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(long*)self = (long)value.ToPointer();
        return self;
    }

    internal unsafe static dt* ehw(dt* _Val)
    {
        return _Val;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorsEqual(de* self, de* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1 : 0) != 0;
    }

    internal unsafe static dt* DereferenceConst(ds* self)
    {
        return (dt*)(*(long*)self + 32L);
    }

    internal unsafe static ds* InitTreeIterator(ds* self, eb* _Pnode, ec* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal unsafe static ec* GetTreeVal(ed* self)
    {
        return (ec*)self;
    }

    internal unsafe static ee* GetKeyCompare(ed* self)
    {
        return (ee*)self;
    }

    /// <summary>
    /// Frees the node whose address is stored at the start of the tree, through DeallocateNode with
    /// its one-node size of 48 bytes.
    /// </summary>
    internal unsafe static void FreeHeadNode(ed* self)
    {
        Module1.DeallocateNode((ei*)self, (eb*)(*(long*)self));
    }

    /// <summary>
    /// Stores the node pointer that ejp returns for the key into result, so the result is an
    /// iterator over that node.
    /// </summary>
    internal unsafe static ds* Find(du* self, ds* result, uint* _Keyval)
    {
        *(long*)result = (long)Module1.ejp(self, _Keyval);
        return result;
    }

    /// <summary>
    /// Both keys are read as unsigned 32-bit values. A stored int of -1 becomes 4294967295 and so
    /// sorts after 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool KeyLess(ee* self, uint* _Left, uint* _Right)
    {
        return (byte)(((uint)(*(int*)_Left) < (uint)(*(int*)_Right)) ? 1 : 0) != 0;
    }

    internal unsafe static eg* GetTreeStorage(ef* self)
    {
        return (eg*)self;
    }

    internal unsafe static ee* GetKeyCompare(ef* self)
    {
        return (ee*)self;
    }

    internal unsafe static ec* GetTreeVal(eg* self)
    {
        return (ec*)self;
    }

    internal unsafe static dt* Dereference(de* self)
    {
        return (dt*)(*(long*)self + 32L);
    }

    internal unsafe static de* InitTreeIterator(de* self, eb* _Pnode, ec* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal unsafe static void FreeNode(ed* self, eb* _Pnode)
    {
        Module1.DeallocateNode((ei*)self, _Pnode);
    }

    internal unsafe static uint* GetKey(du* self, dt* _Val)
    {
        return (uint*)_Val;
    }

    internal unsafe static eh* InitTreeIterator(eh* self, eb* _Pnode, ec* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// The tree's first 8 bytes hold the head node address. The head's left link is at offset 0 of
    /// that node, its parent at 8 and its right at 16.
    /// </summary>
    internal unsafe static eb** GetHeadLeft(ec* self)
    {
        return (eb**)(*(long*)self);
    }

    internal unsafe static ei* GetNodeAllocator(ed* self)
    {
        return (ei*)self;
    }

    /// <summary>
    /// Stores the node that ejc returns as the tree's head, in the same slot FreeHeadNode later
    /// frees.
    /// </summary>
    internal unsafe static void CreateHeadNode(ed* self)
    {
        *(long*)self = (long)Module1.ejc(self);
    }

    internal unsafe static ei* GetNodeAllocator(eg* self)
    {
        return (ei*)self;
    }

    internal unsafe static de* eit(de* self)
    {
        Module1.eje((eh*)self);
        return self;
    }

    internal unsafe static eb** GetHeadRight(ec* self)
    {
        return (eb**)(*(long*)self + 16L);
    }

    internal unsafe static eb** GetHeadParent(ec* self)
    {
        return (eb**)(*(long*)self + 8L);
    }

    /// <summary>
    /// Each node takes 48 bytes, so a count of 2 asks for 96 bytes. Counts above 384307168202282325
    /// would overflow the product, so the size is clamped to ulong.MaxValue instead of wrapping to
    /// a small number.
    /// </summary>
    internal unsafe static eb* AllocateNodes(ei* self, ulong _Count)
    {
        ulong num = _Count * 48UL;
        void* ptr;
        if (384307168202282325UL < _Count)
        {
            num = ulong.MaxValue;
        }
        // Requests of 4096 bytes or more go to ell, smaller nonzero requests go to @new, and a
        // zero request returns null without allocating.
        if (num >= 4096UL)
        {
            ptr = Module1.ell(num);
        }
        else if (num != 0UL)
        {
            ptr = Module1.@new(num);
        }
        else
        {
            ptr = null;
        }
        return (eb*)ptr;
    }

    internal unsafe static ec* ejn(ec* _Val)
    {
        return _Val;
    }

    internal unsafe static dt* ejo(dt* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Always passes 48 bytes to delete, which is the size of exactly one node as computed in
    /// AllocateNodes.
    /// </summary>
    internal unsafe static void DeallocateNode(ei* _Al, eb* _Ptr)
    {
        Module1.delete((void*)_Ptr, 48UL);
    }

    /// <summary>
    /// The key is the first 4 bytes of the stored value, read as unsigned by both KeyLess
    /// overloads.
    /// </summary>
    internal unsafe static uint* GetKey(dt* _Val)
    {
        return (uint*)_Val;
    }

    internal unsafe static eb** eju(eb** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copies the 8-byte node pointer from _Newptr into _Ptr. No allocation takes place.
    /// </summary>
    internal unsafe static void ConstructValue(ei* allocator, eb** _Ptr, eb** _Newptr)
    {
        *(long*)_Ptr = *(long*)_Newptr;
    }

    internal unsafe static ec* GetTreeValConst(ed* self)
    {
        return (ec*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool KeyLess(du* self, uint* _Left, uint* _Right)
    {
        // Same unsigned ordering as KeyLess on ee, so both comparisons must stay in step.
        return (byte)(((uint)(*(int*)_Left) < (uint)(*(int*)_Right)) ? 1 : 0) != 0;
    }

    internal unsafe static eg* GetTreeStorageConst(ef* self)
    {
        return (eg*)self;
    }

    internal unsafe static ec* GetTreeValConst(eg* self)
    {
        return (ec*)self;
    }

    internal unsafe static ee* GetKeyCompareConst(ed* self)
    {
        return (ee*)self;
    }

    internal unsafe static ee* GetKeyCompareConst(ef* self)
    {
        return (ee*)self;
    }

    internal unsafe static uint* eka(uint* _Arg)
    {
        return _Arg;
    }

    internal unsafe static dv* ekb(dv* _Arg)
    {
        return _Arg;
    }

    internal unsafe static di* ekd(di* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyValue(ei* allocator, eb** _Ptr)
    {
    }

    internal unsafe static ee* ekg(ee* _Arg)
    {
        return _Arg;
    }

    internal unsafe static eb** eki(eb** _Arg)
    {
        return _Arg;
    }

    internal unsafe static ei* ekk(ei* self)
    {
        return self;
    }

    internal unsafe static ds* ekn(ds* self)
    {
        Module1.eks((eh*)self);
        return self;
    }

    internal unsafe static void ReleaseNode(ed* self, eb* _Pnode)
    {
        Module1.DeallocateNode((ei*)self, _Pnode);
    }

    internal unsafe static de* ekr(de* self)
    {
        Module1.eks((eh*)self);
        return self;
    }

    internal unsafe static dt* eku(dt* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Largest node count whose 48-byte total still fits in a ulong. 384307168202282325 × 48 =
    /// 18446744073709551600, while one more node would pass ulong.MaxValue.
    /// </summary>
    internal unsafe static ulong GetMaxSize(du* self)
    {
        return 384307168202282325UL;
    }

    /// <summary>
    /// Same limit as GetMaxSize, so both checks agree with the clamp in AllocateNodes.
    /// </summary>
    internal unsafe static ulong GetNodeAllocatorMaxSize(ei* _Al)
    {
        return 384307168202282325UL;
    }

    internal unsafe static ei* GetNodeAllocatorConst(ed* self)
    {
        return (ei*)self;
    }

    internal unsafe static ei* GetNodeAllocatorConst(eg* self)
    {
        return (ei*)self;
    }

    internal unsafe static eb* elb(du* self, eb* _Node, dt* _Val)
    {
        return _Node;
    }

    internal unsafe static ds* elc(ds* _Arg)
    {
        return _Arg;
    }

    internal unsafe static bool* eld(bool* _Arg)
    {
        return _Arg;
    }

    internal unsafe static ds* ele(ds* _Arg)
    {
        return _Arg;
    }

    internal unsafe static uint* elf(uint* _Arg)
    {
        return _Arg;
    }

    internal unsafe static dv* elg(dv* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Placement form: the memory at _Where is returned as given and _Size is not used to allocate.
    /// </summary>
    internal unsafe static void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    internal unsafe static _Zero_then_variadic_args_t* elh(_Zero_then_variadic_args_t* _Arg)
    {
        return _Arg;
    }

    internal static ulong elk(ulong _Count)
    {
        ulong num = _Count * 48UL;
        // Same 48-byte-per-node sizing as AllocateNodes, with the overflow clamp. For example, a count of 3
        // gives 144, and a count above 384307168202282325 gives ulong.MaxValue.
        num = ((384307168202282325UL >= _Count) ? num : ulong.MaxValue);
        return num;
    }

    internal unsafe static void* elm(ulong _Bytes)
    {
        return Module1.@new(_Bytes);
    }

    internal unsafe static void* AllocateBytes(ulong _Bytes)
    {
        if (_Bytes >= 4096UL)
        {
            return Module1.ell(_Bytes);
        }
        if (_Bytes != 0UL)
        {
            return Module1.@new(_Bytes);
        }
        return null;
    }

    internal unsafe static sbyte* elo(sbyte* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Swaps the two bytes through a temporary. Passing the same pointer twice leaves the byte
    /// unchanged.
    /// </summary>
    internal unsafe static void SwapChars(sbyte* _Left, sbyte* _Right)
    {
        sbyte b = *_Left;
        *_Left = *_Right;
        *_Right = b;
    }

    internal unsafe static void elq(_Iterator_base0* self, void* _Myproxy)
    {
    }

    /// <summary>
    /// The id buffer's address sits in the first 8 bytes of self and each id is 8 bytes, so
    /// position 3 gives the buffer address plus 24. The position is not compared with the array
    /// length, so the caller keeps it in range.
    /// </summary>
    internal unsafe static GcDbObjectId* GetObjectIdAt(dg* self, int _Pos)
    {
        return (GcDbObjectId*)(_Pos * 8L + *(long*)self);
    }

    internal unsafe static GcDbObjectId* elv(GcDbObjectId* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// When the values are equal, the left pointer is returned. Comparing 5 with 5 gives _Left, and
    /// 4 with 7 gives _Right.
    /// </summary>
    internal unsafe static int* MaxOf(int* _Left, int* _Right)
    {
        int* result;
        if (*_Left >= *_Right)
        {
            result = _Left;
        }
        else
        {
            result = _Right;
        }
        return result;
    }

    /// <summary>
    /// An object id is a single 8-byte value, so assignment copies that value and returns self for
    /// chaining.
    /// </summary>
    internal unsafe static GcDbObjectId* AssignObjectId(GcDbObjectId* self, GcDbObjectId* other)
    {
        *(long*)self = *(long*)other;
        return self;
    }

    internal unsafe static long elz(GcDbObjectId* self)
    {
        return *(long*)self;
    }

    /// <summary>
    /// Hands the array to emh with 0 as the second argument.
    /// </summary>
    internal unsafe static void DestroyArray(dg* self)
    {
        Module1.emh(self, 0);
    }

    /// <summary>
    /// Sets the id's 8-byte value to zero.
    /// </summary>
    internal unsafe static GcDbObjectId* InitObjectId(GcDbObjectId* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal unsafe static void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer, GcDbObjectId* pDest, ulong nBufLen, GcDbObjectId* pSource, ulong nCount)
    {
    }

    /// <summary>
    /// Copies _SourceSize bytes after checking the pointers and sizes. It returns 0 on success, or
    /// stores the failing code in errno, calls _invalid_parameter_noinfo and returns that code.
    /// </summary>
    internal unsafe static int eme(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
    {
        // A zero-byte copy succeeds even when either pointer is null, because this check runs
        // first.
        if (_SourceSize == 0UL)
        {
            return 0;
        }
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        // A destination smaller than the source gives code 34 and copies nothing. Equal sizes pass
        // the check.
        if (_DestinationSize < _SourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        // memmove is used, so a source and destination that overlap are still copied correctly.
        Module1.memmove(_Destination, _Source, _SourceSize);
        return 0;
    }
}
