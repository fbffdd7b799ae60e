/*
 * Static helpers that work on native plotting, publishing and module structures through raw
 * pointers. Most read or write the 8-byte pointer at the start of a wrapper. Getters return it,
 * and element getters add index times the element size. Release methods drop a reference and zero
 * the slot, while Detach methods hand the pointer over without releasing it. Plot reactor
 * callbacks wrap their native arguments and raise the matching event on a new PlotReactorManager.
 * The memmove_s-style copiers check sizes before moving any bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using ATL;
using ATL.ATLImplementationDetails;
using Gdiplus;
using NordaRia.ApplicationServices;
using NordaRia.PlottingServices;
using NordaRia.Publishing;
using std;

internal partial class Module1
{
/// <summary>
/// Stores the stub address as the id's 8-byte value and returns the same pointer, so the call can
/// be chained.
/// </summary>
internal static unsafe GcDbObjectId* InitObjectId(GcDbObjectId* a,GcDbStub* stub)
{
*(long*)a=(long)stub;
return a;
}
internal static unsafe void DestroyArray(nu* a)
{
ewj(a,0);
}
/// <summary>
/// The element address is the base pointer stored at the start of a plus index × 8, e.g. index 3
/// lies 24 bytes past the base. Nothing here checks index against a length.
/// </summary>
internal static unsafe GcString* GetStringAt(nu* a,int index)
{
return (GcString*)(index*8L+*(long*)a);
}
internal static unsafe void DestroyArray(hj* a)
{
ewl(a,0);
}
/// <summary>
/// Always calls ggm. With flag bit 1 set, the memory is also freed: through gjr, or through delete
/// with 8 bytes when bit 4 is set too, e.g. flags 5. With flags 0, the memory is kept. Returns a in
/// every case.
/// </summary>
internal static unsafe void* DeleteGcString(GcString* a,uint flags)
{
ggm(a);
if((flags&1U)!=0U)
{
if((flags&4U)==0U)
{
gjr(a);
}
else
{
delete(a, 8uL);
}
}
return a;
}
/// <summary>
/// Returns its argument unchanged, as do the other Forward overloads.
/// </summary>
internal static unsafe GcPlDSDEntry* Forward(GcPlDSDEntry* _Arg)
{
return _Arg;
}
/// <summary>
/// Has an empty body, like each VerifyCopy overload, so a call checks nothing.
/// </summary>
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcPlDSDEntry* pDest,ulong nBufLen,GcPlDSDEntry* pSource,ulong nCount)
{
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcString* pDest,ulong nBufLen,GcString* pSource,ulong nCount)
{
}
internal static unsafe GcString* Forward(GcString* _Arg)
{
return _Arg;
}
/// <summary>
/// Returns the character pointer held in the first 8 bytes of a.
/// </summary>
internal static unsafe char* ewy(GcString* a)
{
return (char*)*(long*)a;
}
/// <summary>
/// Same pattern as DeleteGcString, but with no bit-4 choice: bit 1 alone frees 24 bytes.
/// </summary>
internal static unsafe void* DeleteArray(hj* a,uint flags)
{
ewl(a,0);
if((flags&1U)!=0U)
{
delete(a, 24uL);
}
return a;
}
/// <summary>
/// Elements are 16 bytes apart: index 2 lies 32 bytes past the stored base.
/// </summary>
internal static unsafe GcPlDSDEntry* GetDSDEntryAt(hj* a,int index)
{
return (GcPlDSDEntry*)(index*16L+*(long*)a);
}
/// <summary>
/// Returns a so the call can be chained.
/// </summary>
internal static unsafe hj* InitArray(hj* a)
{
eww(a,0);
return a;
}
internal static unsafe void DestroyArray(nx* a)
{
exk(a,0);
}
internal static unsafe char** GetCharPointerAt(nx* a,int index)
{
return (char**)(index*8L+*(long*)a);
}
/// <summary>
/// Counts are in elements and turned into bytes at 8 each, e.g. nBufLen 4 and nCount 3 give a
/// 32-byte limit and a 24-byte copy. A count of 0 copies nothing. A shared buffer goes through exo,
/// whose memmove copes with overlap.
/// </summary>
internal static unsafe void CopyOrMoveElements(char** pDest,ulong nBufLen,char** pSource,ulong nCount,[MarshalAs(UnmanagedType.U1)] bool bSameBuffer)
{
if(nCount>0uL)
{
if(bSameBuffer)
{
exo(pDest,nBufLen*8uL,pSource,nCount*8uL);
}
else
{
exn(pDest,nBufLen*8uL,pSource,nCount*8uL);
}
}
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,char** pDest,ulong nBufLen,char** pSource,ulong nCount)
{
}
/// <summary>
/// Checks run in this order: a zero source size returns 0 even with null pointers; a null pointer
/// sets errno to 22 and returns 22; a destination smaller than the source sets 34 and returns 34.
/// Only then are bytes moved, e.g. 16 bytes of room for 24 gives 34 and copies nothing. exz, fbw
/// and memmove_s below apply the same checks.
/// </summary>
internal static unsafe int exo(void* _Destination,ulong _DestinationSize,void* _Source,ulong _SourceSize)
{
if(_SourceSize==0uL)
{
return 0;
}
if(_Destination==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_Source==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_DestinationSize<_SourceSize)
{
*_errno()=34;
_invalid_parameter_noinfo();
return 34;
}
memmove(_Destination,_Source,_SourceSize);
return 0;
}
/// <summary>
/// Frees 24 bytes when flag bit 1 is set, after exu has run.
/// </summary>
internal static unsafe void* DeleteArray(nz* a,uint flags)
{
exu(a,0);
if((flags&1U)!=0U)
{
delete(a, 24uL);
}
return a;
}
internal static unsafe void DestroyArray(nz* a)
{
exu(a,0);
}
/// <summary>
/// Elements are 16 bytes apart.
/// </summary>
internal static unsafe GcPlPlotConfigInfo* GetPlotConfigInfoAt(nz* a,int index)
{
return (GcPlPlotConfigInfo*)(index*16L+*(long*)a);
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcPlPlotConfigInfo* pDest,ulong nBufLen,GcPlPlotConfigInfo* pSource,ulong nCount)
{
}
internal static unsafe GcPlPlotConfigInfo* Forward(GcPlPlotConfigInfo* _Arg)
{
return _Arg;
}
internal static unsafe int exz(void* _Destination,ulong _DestinationSize,void* _Source,ulong _SourceSize)
{
if(_SourceSize==0uL)
{
return 0;
}
if(_Destination==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_Source==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_DestinationSize<_SourceSize)
{
*_errno()=34;
_invalid_parameter_noinfo();
return 34;
}
memmove(_Destination,_Source,_SourceSize);
return 0;
}
/// <summary>
/// Returns the stored pointer without taking a reference.
/// </summary>
internal static unsafe GcPlPlotPageInfo* GetPlotPageInfo(ob* a)
{
return (GcPlPlotPageInfo*)*(long*)a;
}
/// <summary>
/// Releases only when the slot is non-zero and then zeroes it, so a second call does nothing. The
/// Alt version below is identical.
/// </summary>
internal static unsafe void ReleasePlotPageInfo(ob* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxRelease(nnn);
*(long*)a=0L;
}
}
internal static unsafe void ReleasePlotPageInfoAlt(ob* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxRelease(nnn);
*(long*)a=0L;
}
}
/// <summary>
/// The GcRxObjMod argument is not used; gfr receives only the slot and the new object.
/// </summary>
internal static unsafe ob* AssignPlotPageInfo(ob* a,GcPlPlotPageInfo* pObject,GcRxObjMod _)
{
gfr((GcBaseObjectPtr*)a,(GcRxObject*)pObject);
return a;
}
internal static unsafe void DestroyPlotPageInfo(oc* a)
{
gop((GcPlPlotPageInfo*)a);
}
/// <summary>
/// Each plot notification builds its event arguments from the native pointers and raises the event
/// on a new PlotReactorManager, which is also passed as the sender.
/// </summary>
internal static unsafe void OnBeginPlot(CPlotReactor* a,GcPlPlotProgress* pPlotProgress,GcPlPlotReactor.PlotType type)
{
IntPtr obj = new IntPtr((void*)pPlotProgress);
BeginPlotEventArgs val = new BeginPlotEventArgs(new PlotProgress(obj, false), (PlotType)type);
PlotReactorManager val2 = new PlotReactorManager();
val2.raise_BeginPlot(val2, val);
}
internal static unsafe void OnBeginDocument(CPlotReactor* a,GcPlPlotInfo* plotInfo,char* pDocname,int nCopies,[MarshalAs(UnmanagedType.U1)] bool bPlotToFile,char* pFilename)
{
// Both names are copied into managed strings before the event runs; a null pointer gives an empty
// string.
string docname = new string(pDocname);
string filename = new string(pFilename);
IntPtr obj = new IntPtr((void*)plotInfo);
BeginDocumentEventArgs val = new BeginDocumentEventArgs(new PlotInfo(obj, false), docname, nCopies, bPlotToFile, filename);
PlotReactorManager val2 = new PlotReactorManager();
val2.raise_BeginDocument(val2, val);
}
internal static unsafe void OnBeginPage(CPlotReactor* a,GcPlPlotPageInfo* pageInfo,GcPlPlotInfo* plotInfo,[MarshalAs(UnmanagedType.U1)] bool bLastPage)
{
IntPtr obj = new IntPtr((void*)plotInfo);
PlotInfo val = new PlotInfo(obj, false);
IntPtr obj2 = new IntPtr((void*)pageInfo);
BeginPageEventArgs val2 = new BeginPageEventArgs(new PlotPageInfo(obj2, false), val, bLastPage);
PlotReactorManager val3 = new PlotReactorManager();
val3.raise_BeginPage(val3, val2);
}
/// <summary>
/// The native status is cast by number, so the native and managed enumerations must keep the same
/// numbering.
/// </summary>
internal static unsafe void OnEndPage(CPlotReactor* a,GcPlPlotProgress.SheetCancelStatus status)
{
EndPageEventArgs val = new EndPageEventArgs((SheetCancelStatus)status);
PlotReactorManager val2 = new PlotReactorManager();
val2.raise_EndPage(val2, val);
}
internal static unsafe void OnEndDocument(CPlotReactor* a,GcPlPlotProgress.PlotCancelStatus status)
{
EndDocumentEventArgs val = new EndDocumentEventArgs((PlotCancelStatus)status);
PlotReactorManager val2 = new PlotReactorManager();
val2.raise_EndDocument(val2, val);
}
internal static unsafe void OnEndPlot(CPlotReactor* a,GcPlPlotProgress.PlotCancelStatus status)
{
PlotReactorManager val = new PlotReactorManager();
EndPlotEventArgs val2 = new EndPlotEventArgs((PlotCancelStatus)status);
val.raise_EndPlot(val, val2);
}
internal static unsafe void OnPlotCancelled(CPlotReactor* a)
{
EventArgs val = new EventArgs();
PlotReactorManager val2 = new PlotReactorManager();
val2.raise_PlotCancelled(val2, val);
}
internal static unsafe void OnPageCancelled(CPlotReactor* a)
{
EventArgs val = new EventArgs();
PlotReactorManager val2 = new PlotReactorManager();
val2.raise_PageCancelled(val2, val);
}
/// <summary>
/// Returns the pointer and clears the slot without releasing, so the caller now holds the
/// reference.
/// </summary>
internal static unsafe CPlotReactor* DetachPlotReactor(oe* a)
{
CPlotReactor* result=(CPlotReactor*)*(long*)a;
*(long*)a=0L;
return result;
}
internal static unsafe void ReleasePlotReactor(oe* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxRelease(nnn);
*(long*)a=0L;
}
}
internal static unsafe void ReleasePlotReactorAlt(oe* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxRelease(nnn);
*(long*)a=0L;
}
}
internal static unsafe oe* AssignPlotReactor(oe* a,CPlotReactor* pObject,GcRxObjMod _)
{
gfr((GcBaseObjectPtr*)a,(GcRxObject*)pObject);
return a;
}
/// <summary>
/// Frees 56 bytes when flag bit 1 is set, after ezr has run.
/// </summary>
internal static unsafe void* DeletePlotProperties(GcDMMEPlotProperties* a,uint flags)
{
ezr(a);
if((flags&1U)!=0U)
{
delete(a, 56uL);
}
return a;
}
internal static unsafe void DestroyArray(oj* a)
{
ezh(a,0);
}
/// <summary>
/// Elements are 4 bytes apart: index 5 lies 20 bytes past the stored base.
/// </summary>
internal static unsafe int* GetIntAt(oj* a,int index)
{
return (int*)(index*4L+*(long*)a);
}
/// <summary>
/// Same as the char-pointer version with 4-byte elements, e.g. nCount 3 moves 12 bytes.
/// </summary>
internal static unsafe void CopyOrMoveElements(int* pDest,ulong nBufLen,int* pSource,ulong nCount,[MarshalAs(UnmanagedType.U1)] bool bSameBuffer)
{
if(nCount>0uL)
{
if(bSameBuffer)
{
fbw(pDest,nBufLen*4uL,pSource,nCount*4uL);
}
else
{
fbx(pDest,nBufLen*4uL,pSource,nCount*4uL);
}
}
}
/// <summary>
/// Always goes through fbx; there is no same-buffer branch.
/// </summary>
internal static unsafe void CopyElements(int* pDest,ulong nBufLen,int* pSource,ulong nCount)
{
if(nCount>0uL)
{
fbx(pDest,nBufLen*4uL,pSource,nCount*4uL);
}
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,int* pDest,ulong nBufLen,int* pSource,ulong nCount)
{
}
internal static unsafe ol* InitArray(ol* a)
{
ezn(a,0);
return a;
}
internal static unsafe om* InitArray(om* a)
{
ezp(a,0);
return a;
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcDMMEPlotProperty* pDest,ulong nBufLen,GcDMMEPlotProperty* pSource,ulong nCount)
{
}
/// <summary>
/// Assigning an array to itself skips fae.
/// </summary>
internal static unsafe oo* AssignArray(oo* a,oo* _)
{
if(a!=_)
{
fae(a,_);
}
return a;
}
internal static unsafe GcDMMEPlotProperty* Forward(GcDMMEPlotProperty* _Arg)
{
return _Arg;
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcDMMXMLAttribute* pDest,ulong nBufLen,GcDMMXMLAttribute* pSource,ulong nCount)
{
}
internal static unsafe char* fan(GcDMMXMLAttribute* a)
{
return (char*)*(long*)a;
}
internal static unsafe GcDMMXMLAttribute* Forward(GcDMMXMLAttribute* _Arg)
{
return _Arg;
}
/// <summary>
/// Frees 32 bytes when flag bit 1 is set, after fax has run.
/// </summary>
internal static unsafe void* DeleteXmlAttribute(GcDMMXMLAttribute* a,uint flags)
{
fax(a);
if((flags&1U)!=0U)
{
delete(a, 32uL);
}
return a;
}
internal static unsafe void DestroyArray(oo* a)
{
faz(a,0);
}
/// <summary>
/// Frees 64 bytes when flag bit 1 is set, after fbb has run.
/// </summary>
internal static unsafe void* DeletePlotProperty(GcDMMEPlotProperty* a,uint flags)
{
fbb(a);
if((flags&1U)!=0U)
{
delete(a, 64uL);
}
return a;
}
internal static unsafe void DestroyArray(ol* a)
{
fbd(a,0);
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcDMMWideString* pDest,ulong nBufLen,GcDMMWideString* pSource,ulong nCount)
{
}
internal static unsafe GcDMMWideString* Forward(GcDMMWideString* _Arg)
{
return _Arg;
}
/// <summary>
/// Null pointers are skipped, so gij only ever receives non-null strings.
/// </summary>
internal static unsafe void fbo(char* pwsz)
{
if(pwsz!=null)
{
gij(pwsz);
}
}
internal static unsafe void DestroyArray(om* a)
{
fbr(a,0);
}
/// <summary>
/// The node number is the first 4 bytes of the node; SetNodeNumber writes the same place.
/// </summary>
internal static unsafe int GetNodeNumber(GcDMMNode* a)
{
return *(int*)a;
}
internal static unsafe int fbw(void* _Destination,ulong _DestinationSize,void* _Source,ulong _SourceSize)
{
if(_SourceSize==0uL)
{
return 0;
}
if(_Destination==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_Source==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_DestinationSize<_SourceSize)
{
*_errno()=34;
_invalid_parameter_noinfo();
return 34;
}
memmove(_Destination,_Source,_SourceSize);
return 0;
}
/// <summary>
/// Hands the reactor pointer to the caller and clears the slot without releasing it.
/// </summary>
internal static unsafe MgDwfMetadataManagerReactor* DetachMetadataManagerReactor(ot* a)
{
MgDwfMetadataManagerReactor* result=(MgDwfMetadataManagerReactor*)*(long*)a;
*(long*)a=0L;
return result;
}
internal static unsafe void ReleaseMetadataManagerReactor(ot* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxRelease(nnn);
*(long*)a=0L;
}
}
/// <summary>
/// The slot holds a GCHandle as an integer; turning it back into a handle gives the Publisher.
/// </summary>
[SecuritySafeCritical]
internal static unsafe Publisher GetPublisher(ov* a)
{
IntPtr value = new IntPtr(*(long*)a);
GCHandle val = (GCHandle)value;
return (Publisher)val.Target;
}
/// <summary>
/// Changes the target of the existing handle; no new handle is allocated.
/// </summary>
[SecurityCritical, DebuggerStepThrough]
internal static unsafe ov* AssignPublisher(ov* a,Publisher t)
{
IntPtr value = new IntPtr(*(long*)a);
GCHandle val = (GCHandle)value;
val.Target = t;
return a;
}
/// <summary>
/// Frees the handle and zeroes the slot. The order is InitPublisherHandle, then get or assign, then
/// free.
/// </summary>
[SecurityCritical, DebuggerStepThrough]
internal static unsafe void FreePublisherHandle(ov* a)
{
IntPtr value = new IntPtr(*(long*)a);
GCHandle val = (GCHandle)value;
val.Free();
*(long*)a=0L;
}
/// <summary>
/// A normal GCHandle keeps the Publisher alive until FreePublisherHandle runs.
/// </summary>
internal static unsafe ov* InitPublisherHandle(ov* a,Publisher t)
{
IntPtr val=(IntPtr)GCHandle.Alloc((object)t);
*(long*)a=(long)val;
return a;
}
internal static unsafe void ReleaseMetadataManagerReactorAlt(ot* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxRelease(nnn);
*(long*)a=0L;
}
}
internal static unsafe ot* AssignMetadataManagerReactor(ot* a,MgDwfMetadataManagerReactor* pObject,GcRxObjMod _)
{
gfr((GcBaseObjectPtr*)a,(GcRxObject*)pObject);
return a;
}
/// <summary>
/// Ignores the notification; the three overloads below do the same.
/// </summary>
internal static unsafe void OnDMMReactorDefault(GcDMMReactor* a,GcDMMSheetReactorInfo* pInfo)
{
}
internal static unsafe void OnDMMReactorDefault(GcDMMReactor* a,GcDMMEntityReactorInfo* pInfo)
{
}
internal static unsafe void OnDMMReactorDefaultAlt(GcDMMReactor* a,GcDMMEntityReactorInfo* pInfo)
{
}
internal static unsafe void OnDMMReactorDefaultAlt(GcDMMReactor* a,GcDMMSheetReactorInfo* pInfo)
{
}
internal static unsafe void DestroyArray(oy* a)
{
fdf(a,0);
}
internal static unsafe void* DeleteResourceInfo(GcDMMResourceInfo* a,uint flags)
{
fdv(a);
if((flags&1U)!=0U)
{
delete(a, 24uL);
}
return a;
}
internal static unsafe GcDMMResourceInfo* Forward(GcDMMResourceInfo* _Arg)
{
return _Arg;
}
internal static unsafe void VerifyCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer,GcDMMResourceInfo* pDest,ulong nBufLen,GcDMMResourceInfo* pSource,ulong nCount)
{
}
internal static unsafe GcadCertCRC* fea(GcadCertCRC* a)
{
fdz(a);
return a;
}
/// <summary>
/// Terminate runs the two steps in the reverse order.
/// </summary>
internal static unsafe void InitializeModule(ApMgModule* a)
{
Application.Initialize();
DotNetLoader.Initialize();
}
internal static unsafe void TerminateModule(ApMgModule* a)
{
DotNetLoader.Terminate();
Application.CleanUp();
}
/// <summary>
/// Answers every module message with kRetOK.
/// </summary>
internal static unsafe GcRx.AppRetCode OnModuleMessage(ApMgModule* a,GcRx.AppMsgCode msg,void* pkt)
{
return GcRx.AppRetCode.kRetOK;
}
/// <summary>
/// The first call builds the module from the handle value through feh, caches it in cii and zeroes
/// the caller's handle. Later calls return the cache without touching hModule, until
/// deleteModuleObject clears it.
/// </summary>
internal static unsafe GcRxModule* gcrxCreateModuleObject(HINSTANCE__** hModule)
{
if(cii==null)
{
GcRxModule* result=(cii=(GcRxModule*)feh(*(long*)hModule));
*(long*)hModule=0L;
return result;
}
return cii;
}
/// <summary>
/// Reports the fixed numbers 23, 0, 0, 0.
/// </summary>
internal static unsafe void gcrxGetApiVersion(int* nMajorVersion,int* nMinorVersion,int* nMajorBuildVersion,int* nMinorBuildVersion)
{
*nMajorVersion=23;
*nMinorVersion=0;
*nMajorBuildVersion=0;
*nMinorBuildVersion=0;
}
internal static unsafe void deleteModuleObject()
{
cii=null;
}
internal static unsafe void DestroyModule(pa* a)
{
gpb((GcRxExtendModule*)a);
}
internal static unsafe void DestroyModule(ApMgModule* a)
{
gpb((GcRxExtendModule*)a);
}
/// <summary>
/// These four wrappers pass buf on with a fixed capacity of 1024, so buf must hold that much.
/// </summary>
internal static unsafe int gcdbRToS(double v,int unit,int prec,c.pc* buf)
{
return gcdbRToS(v,unit,prec,(char*)buf,1024uL);
}
internal static unsafe int gcdbAngToS(double v,int unit,int prec,c.pc* buf)
{
return gcdbAngToS(v,unit,prec,(char*)buf,1024uL);
}
internal static unsafe int gcdbRawAngToS(double v,int unit,int prec,c.pc* buf)
{
return gcdbRawAngToS(v,unit,prec,(char*)buf,1024uL);
}
internal static unsafe int gcedFindFile(char* pszName,c.pc* buf)
{
return gcedFindFile(pszName,(char*)buf,1024uL);
}
internal static unsafe int memmove_s(void* _Destination,ulong _DestinationSize,void* _Source,ulong _SourceSize)
{
if(_SourceSize==0uL)
{
return 0;
}
if(_Destination==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_Source==null)
{
*_errno()=22;
_invalid_parameter_noinfo();
return 22;
}
if(_DestinationSize<_SourceSize)
{
*_errno()=34;
_invalid_parameter_noinfo();
return 34;
}
memmove(_Destination,_Source,_SourceSize);
return 0;
}
/// <summary>
/// A positive x keeps its low 16 bits and gets 0x80070000 set, e.g. 5 gives 0x80070005. Zero and
/// values with the top bit set pass through unchanged.
/// </summary>
internal static int HRESULT_FROM_WIN32(uint x)
{
return ((int)x>0) ? ((int)((x&0xFFFF)|0x80070000)) : ((int)x);
}
internal static unsafe int MultiplyUInt32(uint* piResult,uint iLeft,uint iRight)
{
// The product is computed in 64 bits so that it cannot wrap before the check.
ulong num=iLeft*(ulong)iRight;
// For example, 65536 × 65536 = 4294967296 exceeds the limit, so the method returns the negative
// code and leaves *piResult untouched.
if(num>4294967295uL)
{
return -2147024362;
}
*piResult=(uint)num;
return 0;
}
/// <summary>
/// Raises the exception with no arguments.
/// </summary>
internal static unsafe void AtlRaiseException(uint dwExceptionCode,uint dwExceptionFlags)
{
RaiseException(dwExceptionCode,dwExceptionFlags,0U,null);
}
internal static unsafe void ffb(CComCriticalSection* a)
{
}
/// <summary>
/// Returns 0 on success. When gpd returns 0, the last Win32 error is converted inline exactly as
/// HRESULT_FROM_WIN32 does.
/// </summary>
internal static unsafe int InitCriticalSection(CComCriticalSection* a)
{
int result=0;
if(gpd((_RTL_CRITICAL_SECTION*)a,0U,0U)==0)
{
uint num=GetLastError();
result=((int)num>0) ? ((int)(((int)num&0xFFFF)|-2147024896)) : ((int)num);
}
return result;
}
internal static unsafe int TermCriticalSection(CComCriticalSection* a)
{
DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
return 0;
}
/// <summary>
/// A null string gives null. Otherwise a new string of the same byte length is copied, embedded
/// nulls included.
/// </summary>
internal static unsafe char* CopyBstr(CComBSTR* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn==0L)
{
return null;
}
if(nnn!=0L)
{
return SysAllocStringByteLen(*(long*)a,SysStringByteLen(nnn));
}
return SysAllocStringByteLen(null,0U);
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool BstrIsNull(CComBSTR* a)
{
return *(long*)a==0L;
}
internal static unsafe int CopyVariant(CComVariant* a,tagVARIANT* pSrc)
{
return VariantCopy((tagVARIANT*)a,pSrc);
}
internal static unsafe void SetStringManager(CNilStringData* a,IAtlStringMgr* pMgr)
{
*(long*)a=(long)pMgr;
}
/// <summary>
/// Copies the 8-byte span value and returns a for chaining.
/// </summary>
[SpecialName]
internal static unsafe CFileTimeSpan* AssignFileTimeSpan(CFileTimeSpan* a,CFileTimeSpan* span)
{
*(long*)a=*(long*)span;
return a;
}
internal static int _AfxInitManaged()
{
return 0;
}
internal static unsafe CObject* fhf(CObject* a)
{
return a;
}
internal static unsafe void fhg(CObject* a)
{
}
internal static unsafe void fhh(CObject* a,CArchive* ar)
{
}
/// <summary>
/// Frees the block through delete.
/// </summary>
internal static unsafe void fhi(void* p)
{
delete(p);
}
internal static unsafe void fhj(CObject* a)
{
}
internal static unsafe void fhk(CObject* a,CDumpContext* dc)
{
}
/// <summary>
/// A short read throws an archive exception with code 3.
/// </summary>
internal static unsafe void EnsureRead(CArchive* a,void* lpBuf,uint nCount)
{
if(gpm(a,lpBuf,nCount)!=nCount)
{
AfxThrowArchiveException(3,null);
}
}
/// <summary>
/// Returns a without copying anything from dcSrc.
/// </summary>
[SpecialName]
internal static unsafe CDumpContext* AssignDumpContext(CDumpContext* a,CDumpContext* dcSrc)
{
return a;
}
/// <summary>
/// Moves the handle: a takes h's value and h is left empty.
/// </summary>
[SpecialName]
internal static unsafe CHandle* AssignHandle(CHandle* a,CHandle* h)
{
void* result=(void*)*(long*)h;
*(long*)h=0L;
*(long*)a=(long)result;
return a;
}
internal static unsafe void AttachHandle(CHandle* a,void* h)
{
*(long*)a=(long)h;
}
/// <summary>
/// Returns the handle and empties a, so the caller now holds it.
/// </summary>
internal static unsafe void* DetachHandle(CHandle* a)
{
void* result=(void*)*(long*)a;
*(long*)a=0L;
return result;
}
internal static unsafe CAtlReleaseManagedClassFactories* fib(CAtlReleaseManagedClassFactories* a)
{
return a;
}
/// <summary>
/// Registers fie to run at exit.
/// </summary>
internal static unsafe void fid()
{
_atexit_m((delegate*<void>)(&fie));
}
internal static unsafe IAtlStringMgr* fiq(CAtlStringMgr* a)
{
return (IAtlStringMgr*)a;
}
internal static void fir()
{
}
internal static unsafe void fiu(CAtlStringMgr* a)
{
}
internal static unsafe CAtlStringMgrStaticInitializer* fiv(CAtlStringMgrStaticInitializer* a)
{
fil();
return a;
}
internal static unsafe void fiw()
{
fil();
}
internal static unsafe void SetNativePath(GraphicsPath* a,GpPath* nativePath)
{
*(long*)a=(long)nativePath;
}
internal static unsafe CImageStaticInitializer* fjm(CImageStaticInitializer* a)
{
fji();
fjj();
return a;
}
internal static unsafe void fjp(CImage.CInitGDIPlus* a)
{
fjq(a);
}
/// <summary>
/// Returns long.MaxValue.
/// </summary>
internal static long fjv()
{
return 9223372036854775807L;
}
internal static unsafe void DestroyExceptionPtr(exception_ptr* a)
{
__ExceptionPtrDestroy((exception_ptr*)a);
}
[SpecialName]
internal static unsafe exception_ptr* AssignExceptionPtr(exception_ptr* a,exception_ptr* _Rhs)
{
__ExceptionPtrCopy((exception_ptr*)a,(exception_ptr*)_Rhs);
return a;
}
internal static unsafe void AssignChar(sbyte* _Left,sbyte* _Right)
{
*_Left=*_Right;
}
internal static unsafe void fke(_Container_base0* a)
{
}
/// <summary>
/// Ignores A_0 and zeroes the first 8 bytes of a.
/// </summary>
[SpecialName]
internal static unsafe _Container_base12* fkf(_Container_base12* a,_Container_base12* A_0)
{
*(long*)a=0L;
return a;
}
/// <summary>
/// Copies the parent's first 8 bytes only when a parent is given; with null, a is left as it was.
/// </summary>
internal static unsafe void fki(_Iterator_base12* a,_Container_base12* _Parent)
{
if(_Parent!=null)
{
*(long*)a=*(long*)_Parent;
}
}
internal static ulong fkj(ulong _Count)
{
return _Count;
}
internal static unsafe GcDbDimension* GetDimension(GcDbDimData* a)
{
return (GcDbDimension*)*(long*)a;
}
internal static unsafe void SetNodeNumber(GcDMMNode* a,int number)
{
*(int*)a=number;
}
[SpecialName]
internal static unsafe GcDMMXMLAttribute* AssignXmlAttribute(GcDMMXMLAttribute* a,GcDMMXMLAttribute* src)
{
fau(a,src);
return a;
}
[SpecialName]
internal static unsafe lb* flu(lb* a,lb* _)
{
return a;
}
/// <summary>
/// After gfr, takes an extra reference when the slot is non-null; the plain Assign helpers above
/// call gfr alone.
/// </summary>
[SpecialName]
internal static unsafe GcRxObjectPtr* AssignRxObject(GcRxObjectPtr* a,GcRxObjectPtr* pSource)
{
gfr((GcBaseObjectPtr*)a,(GcRxObject*)(*(long*)pSource));
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxAddRef(nnn);
}
return a;
}
internal static unsafe GcRxObject* GetRxObject(GcRxObjectPtr* a)
{
return (GcRxObject*)*(long*)a;
}
internal static unsafe void AddRefRxObject(GcRxObjectPtr* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxAddRef(nnn);
}
}
internal static unsafe void fmc(CBinaryData* a,ulong value)
{
}
internal static unsafe void fmh(CBitBinaryData* a)
{
flz((CBinaryData*)a);
}
/// <summary>
/// Copies the pointer and, when it is non-zero, passes it to gpl; fmk does the same with a's own
/// pointer.
/// </summary>
[SpecialName]
internal static unsafe GcDbDatabasePtr* AssignDatabase(GcDbDatabasePtr* a,GcDbDatabasePtr* pObject)
{
long num=(long)(*(long*)pObject);
*(long*)a=num;
if(num!=0L)
{
gpl((GcDbDatabasePtr*)a,(GcDbDatabase*)num);
}
return a;
}
internal static unsafe GcDbDatabase* GetDatabase(GcDbDatabasePtr* a)
{
return (GcDbDatabase*)*(long*)a;
}
internal static unsafe void fmk(GcDbDatabasePtr* a)
{
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gpl((GcDbDatabasePtr*)a,(GcDbDatabase*)nnn);
}
}
/// <summary>
/// The grip point sits at offset 0 of the grip data.
/// </summary>
internal static unsafe GcGePoint3d* GetGripPoint(GcDbGripData* a)
{
return (GcGePoint3d*)a;
}
/// <summary>
/// A negative HRESULT means failure and is raised through _com_issue_error; zero and positive
/// values pass.
/// </summary>
internal static void CheckError(int hr)
{
if(hr<0)
{
_com_issue_error(hr);
}
}
[SpecialName]
internal static unsafe _variant_t* InitVariant(_variant_t* a,_variant_t* varSrc)
{
// The destination is initialised first, because VariantCopy clears the destination before copying.
VariantInit((tagVARIANT*)a);
int num=VariantCopy((tagVARIANT*)a,(tagVARIANT*)varSrc);
if(num<0)
{
_com_issue_error(num);
}
return a;
}
/// <summary>
/// Two iterators are equal when their first 8 bytes match.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool IteratorsEqual(cc* a,cc* _Right)
{
return *(long*)a==*(long*)_Right;
}
/// <summary>
/// Same steps as AssignRxObject: gfr, then an extra reference when non-null.
/// </summary>
[SpecialName]
internal static unsafe uj* AssignPointCloudFilter(uj* a,uj* pObject)
{
gfr((GcBaseObjectPtr*)a,(GcRxObject*)(*(long*)pObject));
ulong nnn=(ulong)(*(long*)a);
if(nnn!=0uL)
{
gcrxAddRef(nnn);
}
return a;
}
}
