/*
 * Provides low-level helpers over raw native memory: list and string storage, overflow-checked
 * arithmetic, COM interface-pointer, VARIANT and BSTR wrappers, and GCHandle slots that tie native
 * structures to managed window objects. Many helpers read or write the first 8 bytes of the
 * structure they are given and treat them as an address. Others return that same address as
 * another type, because the part they name starts at offset zero. List nodes are 48 bytes:
 * AllocateNodes multiplies by that size and DeallocateNode frees that size, so the two must agree.
 * The checked arithmetic helpers write a result and return 0 only when no overflow occurs;
 * otherwise they return a negative code and leave the output untouched.
 */
using System;
using System.Runtime.InteropServices;

internal static unsafe partial class Module1
{
    /// <summary>
    /// Reads the first 8 bytes of self as an address and returns it as a double pointer without any
    /// null test. GetDataConst below does exactly the same.
    /// </summary>
    internal static unsafe double* GetData(si* self)
    {
        return (double*)*(long*)self;
    }

    internal static unsafe double* GetDataConst(si* self)
    {
        return (double*)*(long*)self;
    }

    /// <summary>
    /// Has no body, so calling it leaves the string's memory unchanged. StringPairDestructor,
    /// StringValDestructor, BxtyDestructor and TidyString below are empty as well.
    /// </summary>
    internal static unsafe void StringDestructor(std.xo* self)
    {
    }

    internal static unsafe void StringPairDestructor(std.xs* self)
    {
    }

    internal static unsafe void StringValDestructor(std.xw* self)
    {
    }

    /// <summary>
    /// Stores only the node pointer in the iterator's first 8 bytes and ignores _Plist.
    /// IteratorsDiffer compares exactly this field, and IncrementIterator advances it.
    /// </summary>
    internal static unsafe std.cc* InitListIterator(std.cc* self, std.xy* _Pnode, std.xz* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// The list value's first field holds the head node. Offsets used here and in the next two
    /// helpers put a node's next link at 0, its previous link at 8 and its value at 16. A head at
    /// 0x1000 therefore gives 0x1010 here, 0x1000 from GetHeadNext and 0x1008 from GetHeadPrev.
    /// </summary>
    internal static unsafe std.xy** GetHeadValue(std.xz* self)
    {
        return (std.xy**)(*(long*)self + 16L);
    }

    /// <summary>
    /// Returns the head address itself, which is also the address of the head's next-link field at
    /// offset 0.
    /// </summary>
    internal static unsafe std.xy** GetHeadNext(std.xz* self)
    {
        return (std.xy**)*(long*)self;
    }

    internal static unsafe std.xy** GetHeadPrev(std.xz* self)
    {
        return (std.xy**)(*(long*)self + 8L);
    }

    /// <summary>
    /// Returns self and ignores _Al, so copying the node allocator writes no bytes.
    /// </summary>
    internal static unsafe std.yb* CopyNodeAllocator(std.yb* self, std.yb* _Al)
    {
        return self;
    }

    /// <summary>
    /// The list value, the node allocator and the list pair all begin at self's address, so these
    /// accessors only reinterpret the pointer and apply no offset.
    /// </summary>
    internal static unsafe std.xz* GetListVal(std.yc* self)
    {
        return (std.xz*)self;
    }

    internal static unsafe std.xz* GetListValConst(std.yc* self)
    {
        return (std.xz*)self;
    }

    internal static unsafe std.yb* GetNodeAllocator(std.yc* self)
    {
        return (std.yb*)self;
    }

    internal static unsafe std.yd* GetListPair(std.yc* self)
    {
        return (std.yd*)self;
    }

    /// <summary>
    /// Frees the node whose address sits in the first field, the one CreateHeadNode stored there.
    /// The field is not cleared afterwards, so it must not be read again until CreateHeadNode runs
    /// once more.
    /// </summary>
    internal static unsafe void FreeHeadNode(std.yc* self)
    {
        DeallocateNode((std.yb*)self, (std.xy*)*(long*)self);
    }

    internal static unsafe GcGiPointCloudFilter* GetPointCloudFilter(uj* self)
    {
        return (GcGiPointCloudFilter*)*(long*)self;
    }

    /// <summary>
    /// Skips the call when the stored pointer is zero, so gcrxAddRef is only ever given a nonzero
    /// address.
    /// </summary>
    internal static unsafe void AddRefPointCloudFilter(uj* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0ul)
        {
            gcrxAddRef(num);
        }
    }

    internal static unsafe void BxtyDestructor(std.xw._Bxty* self)
    {
    }

    /// <summary>
    /// Returns self and ignores _Al, as CopyNodeAllocator does for nodes.
    /// </summary>
    internal static unsafe std.yg* CopyCharAllocator(std.yg* self, std.yg* _Al)
    {
        return self;
    }

    /// <summary>
    /// The string value and its character allocator share self's address, so these four accessors
    /// only cast.
    /// </summary>
    internal static unsafe std.xw* GetStringVal(std.xo* self)
    {
        return (std.xw*)self;
    }

    internal static unsafe std.xw* GetStringValConst(std.xo* self)
    {
        return (std.xw*)self;
    }

    internal static unsafe std.yg* GetCharAllocator(std.xo* self)
    {
        return (std.yg*)self;
    }

    internal static unsafe std.yg* GetCharAllocatorConst(std.xo* self)
    {
        return (std.yg*)self;
    }

    internal static unsafe void TidyString(std.xo* self)
    {
    }

    /// <summary>
    /// Returns the largest signed 64-bit value and never reads self. GetCharAllocatorMaxSize
    /// instead reports the unsigned maximum.
    /// </summary>
    internal static unsafe ulong GetMaxSize(std.rs* self)
    {
        return 9223372036854775807ul;
    }

    /// <summary>
    /// Compares the pointed-to values as unsigned numbers and returns a pointer, not a value. On a
    /// tie the left pointer wins: with both values 5 the result is _Left. MinOf also returns _Left
    /// on a tie.
    /// </summary>
    internal static unsafe ulong* MaxOf(ulong* _Left, ulong* _Right)
    {
        ulong* result;
        if ((ulong)(*(long*)_Left) >= (ulong)(*(long*)_Right))
        {
            result = _Left;
        }
        else
        {
            result = _Right;
        }

        return result;
    }

    internal static unsafe sbyte* AllocateChars(std.yg* self, ulong _Count)
    {
        void* ptr;
        if (_Count >= 4096ul)
        {
            ptr = ell(_Count);
        }
        else
        {
            if (_Count != 0ul)
            {
                ptr = @new(_Count);
            }
            else
            {
                ptr = null;
            }
        }

        return (sbyte*)ptr;
    }

    /// <summary>
    /// Storage, list value, pair and allocator views all start at offset zero, so these helpers
    /// only reinterpret the pointer.
    /// </summary>
    internal static unsafe std.ym* GetListStorage(std.yl* self)
    {
        return (std.ym*)self;
    }

    internal static unsafe std.ym* GetListStorageConst(std.yl* self)
    {
        return (std.ym*)self;
    }

    internal static unsafe std.yd* GetListPairFromList(std.yl* self)
    {
        return (std.yd*)self;
    }

    internal static unsafe std.xz* GetStorageVal(std.ym* self)
    {
        return (std.xz*)self;
    }

    internal static unsafe std.xz* GetStorageValConst(std.ym* self)
    {
        return (std.xz*)self;
    }

    internal static unsafe std.yb* GetStorageAllocator(std.ym* self)
    {
        return (std.yb*)self;
    }

    /// <summary>
    /// Uses the same single-pointer layout as InitListIterator. IncrementIterator relies on this
    /// when it views a std.cc as a std.yn.
    /// </summary>
    internal static unsafe std.yn* InitConstListIterator(std.yn* self, std.xy* _Pnode, std.xz* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal static unsafe std.yb* GetNodeAllocatorConst(std.yc* self)
    {
        return (std.yb*)self;
    }

    internal static unsafe void FreeNode(std.yc* self, std.xy* _Pnode)
    {
        DeallocateNode((std.yb*)self, _Pnode);
    }

    /// <summary>
    /// Copies the 8-byte head field of self into target and returns target, so target ends up
    /// pointing at the same node.
    /// </summary>
    internal static unsafe std.yo* CopyHeadToIterator(std.cs* self, std.yo* target)
    {
        *(long*)target = *(long*)self;
        return target;
    }

    internal static unsafe std.xw* GetPairStringVal(std.xs* self)
    {
        return (std.xw*)self;
    }

    internal static unsafe std.xw* GetPairStringValConst(std.xs* self)
    {
        return (std.xw*)self;
    }

    internal static unsafe std.yg* GetPairCharAllocator(std.xs* self)
    {
        return (std.yg*)self;
    }

    internal static unsafe std.yg* GetPairCharAllocatorConst(std.xs* self)
    {
        return (std.yg*)self;
    }

    internal static unsafe ulong GetCharAllocatorMaxSize(std.yg* allocator)
    {
        return 18446744073709551615ul;
    }

    internal static unsafe std.yb* GetStorageAllocatorConst(std.ym* self)
    {
        return (std.yb*)self;
    }

    /// <summary>
    /// Returns true when the two stored node pointers differ. Two iterators on the same node
    /// compare equal whatever list they were made from.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IteratorsDiffer(std.cc* self, std.cc* _Right)
    {
        return (byte)(*(long*)self != *(long*)_Right ? 1u : 0u) != 0;
    }

    internal static unsafe std.yo* InitUncheckedIterator(std.yo* self, std.xy* _Pnode, std.xz* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// Stores the node returned by fql in the first field. FreeHeadNode later releases that same
    /// node, and the GetHead helpers read through it.
    /// </summary>
    internal static unsafe void CreateHeadNode(std.yc* self)
    {
        *(long*)self = (long)fql(self);
    }

    /// <summary>
    /// Advances by passing the same memory to fqm as a std.yn, which shares the one-pointer layout.
    /// Returns self so calls can be chained.
    /// </summary>
    internal static unsafe std.cc* IncrementIterator(std.cc* self)
    {
        fqm((std.yn*)self);
        return self;
    }

    internal static unsafe std.xy* AllocateNodes(std.yb* self, ulong _Count)
    {
        ulong num = _Count * 48ul;
        void* ptr;
        if (384307168202282325ul < _Count)
        {
            ptr = ell(18446744073709551615ul);
        }
        else if (num >= 4096ul)
        {
            ptr = ell(num);
        }
        else if (num != 0ul)
        {
            ptr = @new(num);
        }
        else
        {
            ptr = null;
        }

        return (std.xy*)ptr;
    }

    /// <summary>
    /// Tests for room before adding: the sum fits only if tRight is at most ulong.MaxValue - tLeft.
    /// For tLeft = ulong.MaxValue - 1 and tRight = 2 the room is 1, so the method returns the error
    /// code and ptResult keeps its old value. Otherwise it writes the sum and returns 0.
    /// </summary>
    internal static unsafe int AddUInt64(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        int result;
        if (18446744073709551615ul - tLeft < tRight)
        {
            result = -2147024362;
        }
        else
        {
            *(long*)ptResult = (long)(tLeft + tRight);
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Ignores the category name and returns self. Every InitTraceCategory overload below does the
    /// same for its own ATL type.
    /// </summary>
    internal static unsafe ATL.yv* InitTraceCategory(ATL.yv* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.yx* InitTraceCategory(ATL.yx* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.yz* InitTraceCategory(ATL.yz* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zb* InitTraceCategory(ATL.zb* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zd* InitTraceCategory(ATL.zd* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zf* InitTraceCategory(ATL.zf* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zh* InitTraceCategory(ATL.zh* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zj* InitTraceCategory(ATL.zj* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zl* InitTraceCategory(ATL.zl* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zn* InitTraceCategory(ATL.zn* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zp* InitTraceCategory(ATL.zp* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zr* InitTraceCategory(ATL.zr* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zt* InitTraceCategory(ATL.zt* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zv* InitTraceCategory(ATL.zv* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zx* InitTraceCategory(ATL.zx* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.zz* InitTraceCategory(ATL.zz* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aab* InitTraceCategory(ATL.aab* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aad* InitTraceCategory(ATL.aad* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aaf* InitTraceCategory(ATL.aaf* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aah* InitTraceCategory(ATL.aah* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aaj* InitTraceCategory(ATL.aaj* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aal* InitTraceCategory(ATL.aal* self, char* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.aan* InitTraceCategory(ATL.aan* self, char* pszCategoryName)
    {
        return self;
    }

    /// <summary>
    /// A zero tLeft writes 0 and returns at once, which also keeps the next test from dividing by
    /// zero. Otherwise the product fits only if tRight is at most ulong.MaxValue / tLeft. For tLeft
    /// = 3 that limit is 6148914691236517205, so tRight = 6148914691236517206 returns the error
    /// code and leaves ptResult unwritten.
    /// </summary>
    internal static unsafe int MultiplyUInt64(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        if (tLeft == 0ul)
        {
            *(long*)ptResult = 0L;
            return 0;
        }

        if (18446744073709551615ul / tLeft < tRight)
        {
            return -2147024362;
        }

        *(long*)ptResult = (long)(tLeft * tRight);
        return 0;
    }

    /// <summary>
    /// Uses the same room test as AddUInt64, but against int.MaxValue. With tLeft = 2147483600 and
    /// tRight = 100 the room is 47, so the method returns the error code without writing.
    /// </summary>
    internal static unsafe int AddInt32(int* ptResult, int tLeft, int tRight)
    {
        int result;
        if (2147483647 - tLeft < tRight)
        {
            result = -2147024362;
        }
        else
        {
            *ptResult = tLeft + tRight;
            result = 0;
        }

        return result;
    }

    internal static unsafe void DestroyAtlData(ATL.xa* self)
    {
        fog(self);
    }

    /// <summary>
    /// Rounds n up to a multiple of nAlign by adding nAlign - 1 and then clearing the low bits. The
    /// mask gives this result only when nAlign is a power of two. Example: n = 13 with nAlign = 8
    /// gives 20 &amp; ~7 = 16, while n = 16 stays 16.
    /// </summary>
    internal static int AlignUp(int n, uint nAlign)
    {
        return n + (int)nAlign - 1 & ~((int)nAlign - 1);
    }

    /// <summary>
    /// Uses the same room test as AddUInt64, against uint.MaxValue. For tLeft = 4294967290 and
    /// tRight = 10 the room is 5, so the method returns the error code without writing.
    /// </summary>
    internal static unsafe int AddUInt32(uint* ptResult, uint tLeft, uint tRight)
    {
        int result;
        if (4294967295u - tLeft < tRight)
        {
            result = -2147024362;
        }
        else
        {
            *(int*)ptResult = (int)(tLeft + tRight);
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Hands self to ftl with a second argument of 0.
    /// </summary>
    internal static unsafe void ResetData(si* self)
    {
        ftl(self, 0);
    }

    internal static unsafe ulong* MinOf(ulong* _Left, ulong* _Right)
    {
        ulong* result;
        if ((ulong)(*(long*)_Right) >= (ulong)(*(long*)_Left))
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
    /// Reads a base address from self's first field and steps 24 bytes per element, so index 2
    /// lands at base + 48. The index is not compared with any count.
    /// </summary>
    internal static unsafe GcDMMWideString* GetWideStringAt(om* self, int index)
    {
        return (GcDMMWideString*)(index * 24L + *(long*)self);
    }

    /// <summary>
    /// Uses the same base-plus-stride scheme with 64-byte elements, so index 3 lands at base + 192.
    /// </summary>
    internal static unsafe GcDMMEPlotProperty* GetPlotPropertyAt(ol* self, int index)
    {
        return (GcDMMEPlotProperty*)(index * 64L + *(long*)self);
    }

    internal static unsafe sbyte* AddressOf(sbyte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe std.ug* AddressOf(std.ug* _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyValue(std.yb* allocator, std.ug* _Ptr)
    {
    }

    /// <summary>
    /// Deletes exactly 48 bytes, the node size AllocateNodes multiplies by, and does not use _Al.
    /// FreeNode, ReleaseNode and FreeHeadNode all end here.
    /// </summary>
    internal static unsafe void DeallocateNode(std.yb* _Al, std.xy* _Ptr)
    {
        delete(_Ptr, 48ul);
    }

    internal static unsafe sbyte** AddressOf(sbyte** _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyValue(std.yg* allocator, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// Copies the 8-byte pointer value from source into _Ptr and ignores the allocator. The
    /// matching DestroyValue overloads have no body, so nothing runs when a value is removed.
    /// </summary>
    internal static unsafe void ConstructValue(std.yg* allocator, sbyte** _Ptr, sbyte** source)
    {
        *(long*)_Ptr = *(long*)source;
    }

    internal static unsafe std.xz* AddressOf(std.xz* _Val)
    {
        return _Val;
    }

    internal static unsafe std.xy** AddressOf(std.xy** _Val)
    {
        return _Val;
    }

    internal static unsafe void ConstructValue(std.yb* allocator, std.xy** _Ptr, std.xy** source)
    {
        *(long*)_Ptr = *(long*)source;
    }

    /// <summary>
    /// Passes self to ggf as an ATL.dz pointer.
    /// </summary>
    internal static unsafe void DestroyRestoredTabInfo(CMFCRestoredTabInfo* self)
    {
        ggf((ATL.dz*)self);
    }

    /// <summary>
    /// Returns pair unchanged and never reads self.
    /// </summary>
    internal static unsafe std.yd* SelectPair(std.cs* self, std.yd* pair)
    {
        return pair;
    }

    /// <summary>
    /// Sizes reach few in bytes, 8 per double. With nBufLen 10 and nCount 4 the destination is
    /// given as 80 bytes and 32 bytes are copied. A zero count skips the call entirely.
    /// </summary>
    internal static unsafe void CopyElements(double* pDest, ulong nBufLen, double* pSource, ulong nCount)
    {
        if (nCount > 0ul)
        {
            few(pDest, 8ul * nBufLen, pSource, 8ul * nCount);
        }
    }

    internal static unsafe std.xw._Bxty* InitBxty(std.xw._Bxty* self)
    {
        return self;
    }

    internal static unsafe double* Forward(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.yb* Forward(std.yb* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.yg* Forward(std.yg* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyValue(std.yb* allocator, std.xy** _Ptr)
    {
    }

    internal static unsafe sbyte** Forward(sbyte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.yd* Forward(std.yd* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.xy** Forward(std.xy** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void VerifyCopy([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool bSameBuffer, double* pDest, ulong nBufLen, double* pSource, ulong nCount)
    {
    }

    /// <summary>
    /// When source and destination lie in the same buffer the ranges may overlap, so memmove_s is
    /// used; separate buffers go through few. Both sizes are 8 bytes per pointer, and a zero count
    /// calls neither function.
    /// </summary>
    internal static unsafe void CopyOrMoveElements(GcDbStub** pDest, ulong nBufLen, GcDbStub** pSource, ulong nCount, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool bSameBuffer)
    {
        if (nCount > 0ul)
        {
            if (bSameBuffer)
            {
                memmove_s(pDest, 8ul * nBufLen, pSource, 8ul * nCount);
            }
            else
            {
                few(pDest, 8ul * nBufLen, pSource, 8ul * nCount);
            }
        }
    }

    internal static unsafe void CopyElements(GcDbStub** pDest, ulong nBufLen, GcDbStub** pSource, ulong nCount)
    {
        if (nCount > 0ul)
        {
            few(pDest, 8ul * nBufLen, pSource, 8ul * nCount);
        }
    }

    internal static unsafe void CopyOrMoveElements(double* pDest, ulong nBufLen, double* pSource, ulong nCount, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool bSameBuffer)
    {
        if (nCount > 0ul)
        {
            if (bSameBuffer)
            {
                memmove_s(pDest, 8ul * nBufLen, pSource, 8ul * nCount);
            }
            else
            {
                few(pDest, 8ul * nBufLen, pSource, 8ul * nCount);
            }
        }
    }

    internal static unsafe void VerifyCopy([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool bSameBuffer, GcDbStub** pDest, ulong nBufLen, GcDbStub** pSource, ulong nCount)
    {
    }

    internal static unsafe std._One_then_variadic_args_t* Forward(std._One_then_variadic_args_t* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Ignores both tags and builds the node through fuo, with self viewed as std.yc.
    /// </summary>
    internal static unsafe std.xy* BuyNode(std.cs* self, std.ug* _Val, std.cs._Copy_tag copyTag, std.cr tag)
    {
        return fuo((std.yc*)self, _Val);
    }

    internal static unsafe void ReleaseNode(std.yc* self, std.xy* _Pnode)
    {
        DeallocateNode((std.yb*)self, _Pnode);
    }

    internal static unsafe std.ug* Forward(std.ug* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Asks gcrxGetService for service 3 and casts whatever comes back to GcRxDbCoreSvr*.
    /// </summary>
    internal static unsafe GcRxDbCoreSvr* GetDbCoreService()
    {
        return (GcRxDbCoreSvr*)gcrxGetService(3);
    }

    /// <summary>
    /// Forwards to fuv with the layer table viewed as its symbol-table base.
    /// </summary>
    internal static unsafe Gcad.ErrorStatus GetLayerTableRecord(GcDbLayerTable* self, char* entryName, GcDbLayerTableRecord** pRec, GcDb.OpenMode openMode, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool openErasedRec)
    {
        return fuv((GcDbSymbolTable*)self, entryName, pRec, openMode, openErasedRec);
    }

    internal static unsafe Gcad.ErrorStatus GetLayerTable(GcDbDatabase* self, GcDbLayerTable** pTable, GcDb.OpenMode mode)
    {
        return gpy(self, pTable, mode);
    }

    /// <summary>
    /// The first field holds a GCHandle stored as a raw address. This helper turns it back into a
    /// handle and casts the handle's target, so the slot must hold a handle created by
    /// InitDropTargetHandle. GetDropTargetValue below is identical.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe NordaRia.Windows.DropTarget GetDropTarget(dk* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        return (NordaRia.Windows.DropTarget)handle.Target;
    }

    /// <summary>
    /// Reads r's target first, then writes it into the handle self already holds instead of
    /// allocating a new one. Self therefore must have been set up by InitDropTargetHandle.
    /// Afterwards both slots refer to the same DropTarget through separate handles.
    /// </summary>
    internal static unsafe dk* AssignDropTarget(dk* self, dk* r)
    {
        IntPtr intPtr;
        NordaRia.Windows.DropTarget dropTarget = GetDropTargetValue(r);
        intPtr = new System.IntPtr(*(long*)self);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = dropTarget;
        return self;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe dk* InitDropTargetHandle(dk* self)
    {
        IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe NordaRia.Windows.DropTarget GetDropTargetValue(dk* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        return (NordaRia.Windows.DropTarget)handle.Target;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasDocument(ta* self)
    {
        uint num;
        if (*(long*)self == 0L)
        {
            num = 0u;
        }
        else
        {
            num = 1u;
        }

        return (byte)num != 0;
    }

    /// <summary>
    /// A zero pointer is not returned; it is reported through _com_issue_error with a fixed
    /// negative code. A nonzero pointer is returned as is. GetNamedNodeMap, GetNodeList, GetNode
    /// and GetElement work the same way.
    /// </summary>
    internal static unsafe MSXML2.IXMLDOMDocument* GetDocument(ta* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0ul)
        {
            _com_issue_error(-2147467261);
        }

        return (MSXML2.IXMLDOMDocument*)num;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasElement(th* self)
    {
        uint num;
        if (*(long*)self == 0L)
        {
            num = 0u;
        }
        else
        {
            num = 1u;
        }

        return (byte)num != 0;
    }

    /// <summary>
    /// Returns the stored pointer even when it is zero, unlike GetElement. GetNodeRaw is the
    /// matching form for nodes.
    /// </summary>
    internal static unsafe MSXML2.IXMLDOMElement* GetElementRaw(th* self)
    {
        return (MSXML2.IXMLDOMElement*)*(long*)self;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasNamedNodeMap(tk* self)
    {
        uint num;
        if (*(long*)self == 0L)
        {
            num = 0u;
        }
        else
        {
            num = 1u;
        }

        return (byte)num != 0;
    }

    internal static unsafe MSXML2.IXMLDOMNamedNodeMap* GetNamedNodeMap(tk* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0ul)
        {
            _com_issue_error(-2147467261);
        }

        return (MSXML2.IXMLDOMNamedNodeMap*)num;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasNodeList(tl* self)
    {
        uint num;
        if (*(long*)self == 0L)
        {
            num = 0u;
        }
        else
        {
            num = 1u;
        }

        return (byte)num != 0;
    }

    internal static unsafe MSXML2.IXMLDOMNodeList* GetNodeList(tl* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0ul)
        {
            _com_issue_error(-2147467261);
        }

        return (MSXML2.IXMLDOMNodeList*)num;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasNode(tn* self)
    {
        uint num;
        if (*(long*)self == 0L)
        {
            num = 0u;
        }
        else
        {
            num = 1u;
        }

        return (byte)num != 0;
    }

    internal static unsafe MSXML2.IXMLDOMNode* GetNode(tn* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0ul)
        {
            _com_issue_error(-2147467261);
        }

        return (MSXML2.IXMLDOMNode*)num;
    }

    internal static unsafe MSXML2.IXMLDOMNode* GetNodeRaw(tn* self)
    {
        return (MSXML2.IXMLDOMNode*)*(long*)self;
    }

    /// <summary>
    /// Clears the field first so that fvw starts from an empty pointer. A negative result raises an
    /// error, except -2147467262: that code is let through and self is returned. Callers should
    /// therefore test the result with HasNode before use.
    /// </summary>
    internal static unsafe tn* InitNodeFromUnknown(tn* self, IUnknown* p)
    {
        *(long*)self = 0L;
        int num = fvw(self, p);
        if (num < 0 && num != -2147467262)
        {
            _com_issue_error(num);
        }

        return self;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool NodeNotEqualsNull(tn* self, int @null)
    {
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }

        return (byte)(*(long*)self != 0L ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool NodeEqualsNull(tn* self, int @null)
    {
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }

        return (byte)(*(long*)self != 0L ? 0 : 1) != 0;
    }

    /// <summary>
    /// With fCopy, VariantCopy makes an independent copy and any failing HRESULT is raised through
    /// _com_issue_error. Without fCopy, fwk moves the 24 raw bytes into self and the source's
    /// leading type field is set to 0, VT_EMPTY. The source then no longer owns the value, so
    /// clearing it later releases nothing.
    /// </summary>
    internal static unsafe _variant_t* InitVariant(_variant_t* self, tagVARIANT* varSrc, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool fCopy)
    {
        if (fCopy)
        {
            // VariantInit must run first, because VariantCopy clears its destination before
            // copying and would otherwise act on uninitialised bytes.
            VariantInit((tagVARIANT*)self);
            int num = VariantCopy((tagVARIANT*)self, varSrc);
            if (num >= 0)
            {
                return self;
            }

            _com_issue_error(num);
        }

        fwk(self, 24ul, varSrc, 24ul);
        *(short*)varSrc = 0;
        return self;
    }

    internal static unsafe _variant_t* InitVariant(_variant_t* self)
    {
        VariantInit((tagVARIANT*)self);
        return self;
    }

    internal static unsafe void ClearVariant(_variant_t* self)
    {
        VariantClear((tagVARIANT*)self);
    }

    /// <summary>
    /// A null pSrc means convert in place. An in-place request for the type self already holds,
    /// compared through its leading ushort, returns without calling anything. Otherwise
    /// VariantChangeType writes the converted value into self with flags 0, and a failure is raised
    /// through _com_issue_error.
    /// </summary>
    internal static unsafe void ChangeVariantType(_variant_t* self, ushort vartype, _variant_t* pSrc)
    {
        if (pSrc == null)
        {
            pSrc = self;
        }

        if (self == pSrc && vartype == *(ushort*)self)
        {
            return;
        }

        int num = VariantChangeType((tagVARIANT*)self, (tagVARIANT*)pSrc, 0, vartype);
        if (num < 0)
        {
            _com_issue_error(num);
        }
    }

    internal static unsafe _bstr_t* InitBstr(_bstr_t* self, char* bstr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool fCopy)
    {
        _bstr_t.Data_t* ptr;
        var ptr2 = (_bstr_t.Data_t*)@new(24ul);
        bool constructed = false;
        try
        {
            if (ptr2 != null)
            {
                ptr = fxa(ptr2, bstr, fCopy);
            }
            else
            {
                ptr = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(ptr2, 24ul);
            }
        }

        *(long*)self = (long)ptr;
        if (ptr == null)
        {
            _com_issue_error(-2147024882);
        }

        return self;
    }

    /// <summary>
    /// The block's first field holds the BSTR. A zero field yields length 0 without calling
    /// SysStringLen.
    /// </summary>
    internal static unsafe uint GetBstrLength(_bstr_t.Data_t* self)
    {
        ulong num = (ulong)(*(long*)self);
        uint result;
        if (num != 0ul)
        {
            result = SysStringLen(num);
        }
        else
        {
            result = 0u;
        }

        return result;
    }

    /// <summary>
    /// Treats the strings as equal exactly when fxf returns 0.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BstrEquals(_bstr_t* self, _bstr_t* str)
    {
        return fxf(self, str) == 0;
    }

    internal static unsafe void* AllocateBstrData(ulong sz)
    {
        return @new(sz);
    }

    internal static unsafe void DestroyBstrData(_bstr_t.Data_t* self)
    {
        fxq(self);
    }

    /// <summary>
    /// Runs the same teardown as DestroyBstrData, then frees the 24-byte block only if bit 0 of
    /// flags is set. Flags 1 frees the block; flags 0 leaves the memory to the caller. Self is
    /// returned either way.
    /// </summary>
    internal static unsafe void* DeleteBstrData(_bstr_t.Data_t* self, uint flags)
    {
        fxq(self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 24ul);
        }

        return self;
    }

    /// <summary>
    /// Passes a nonzero stored pointer to fxt and then zeroes the field, so a second call does
    /// nothing. FreeBstr below is identical.
    /// </summary>
    internal static unsafe void ReleaseBstr(_bstr_t* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0ul)
        {
            fxt(num);
            *(long*)self = 0L;
        }
    }

    internal static unsafe void FreeBstr(_bstr_t* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0ul)
        {
            fxt(num);
            *(long*)self = 0L;
        }
    }

    /// <summary>
    /// The BSTR sits at offset 0 of the block, so the block address doubles as the address of that
    /// pointer.
    /// </summary>
    internal static unsafe char** GetBstrDataPointer(_bstr_t.Data_t* self)
    {
        return (char**)self;
    }

    /// <summary>
    /// Forwards to grz with self viewed as CGdUiPaletteSet. The Second variant forwards to gry
    /// instead.
    /// </summary>
    internal static unsafe int HandlePaletteSetUnknown(NordaRia.Windows.GcMgPaletteSet* self, IUnknown* pUnk)
    {
        return grz((CGdUiPaletteSet*)self, pUnk);
    }

    internal static unsafe int HandlePaletteSetUnknownSecond(NordaRia.Windows.GcMgPaletteSet* self, IUnknown* pUnk)
    {
        return gry((CGdUiPaletteSet*)self, pUnk);
    }

    internal static unsafe void InvokeDockControlBar(NordaRia.Windows.GcMgPaletteSet* self)
    {
        grw((CGdUiDockControlBar*)self);
    }

    /// <summary>
    /// Ignores self and returns whatever fyz yields. GetPaletteMessageMap does the same with fzd.
    /// </summary>
    internal static unsafe AFX_MSGMAP* GetPaletteSetMessageMap(NordaRia.Windows.GcMgPaletteSet* self)
    {
        return fyz();
    }

    /// <summary>
    /// Ignores self and always returns true.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool PaletteDefaultTrue(NordaRia.Windows.GcMgPalette* self)
    {
        return true;
    }

    internal static unsafe AFX_MSGMAP* GetPaletteMessageMap(NordaRia.Windows.GcMgPalette* self)
    {
        return fzd();
    }

    internal static unsafe void InvokePalette(NordaRia.Windows.GcMgPalette* self)
    {
        gre((CGdUiPalette*)self);
    }

    /// <summary>
    /// Follows the same handle-to-object path as GetDropTarget, casting the target to PaletteSet.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe NordaRia.Windows.PaletteSet GetPaletteSet(amd* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        return (NordaRia.Windows.PaletteSet)handle.Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreePaletteSetHandle(amd* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(long*)self = 0L;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe amd* AssignPaletteSetHandle(amd* self, amd* r)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)r);
        IntPtr intPtr2;
        GCHandle handle = (GCHandle)intPtr;
        intPtr2 = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(handle.Target);
        *(long*)self = (long)intPtr2.ToPointer();
        return self;
    }

    /// <summary>
    /// Allocates a fresh handle to t and stores its address. A null t still produces a valid handle
    /// whose target is null.
    /// </summary>
    internal static unsafe amd* AssignPaletteSetHandle(amd* self, NordaRia.Windows.PaletteSet t)
    {
        IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    /// <summary>
    /// Zeroes the pointer, so HasDocument reports false until a document is stored.
    /// InitElementPointer does the same for elements.
    /// </summary>
    internal static unsafe ta* InitDocumentPointer(ta* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe MSXML2.IXMLDOMElement* GetElement(th* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num == 0ul)
        {
            _com_issue_error(-2147467261);
        }

        return (MSXML2.IXMLDOMElement*)num;
    }

    internal static unsafe th* InitElementPointer(th* self)
    {
        *(long*)self = 0L;
        return self;
    }

    /// <summary>
    /// Appends _Source with wcscat_s, which is told the destination holds 260 wide characters.
    /// Returns wcscat_s's error code, which is 0 on success.
    /// </summary>
    internal static unsafe int AppendPath(c.pb* _Destination, char* _Source)
    {
        return wcscat_s((char*)_Destination, 260ul, _Source);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ElementNotEqualsNull(th* self, int @null)
    {
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }

        return (byte)(*(long*)self != 0L ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ElementEqualsNull(th* self, int @null)
    {
        if (@null != 0)
        {
            _com_issue_error(-2147467261);
        }

        return (byte)(*(long*)self != 0L ? 0 : 1) != 0;
    }

    /// <summary>
    /// These palette and dock-bar handlers have no body, so these events do nothing at this level.
    /// </summary>
    internal static unsafe void OnPaletteDefault(CGdUiPalette* self)
    {
    }

    internal static unsafe void OnPaletteSetDefault(CGdUiPaletteSet* self, int value)
    {
    }

    internal static unsafe void OnPaletteSetDefault(CGdUiPaletteSet* self, CGdUiPalette* palette)
    {
    }

    internal static unsafe void OnPaletteSetDefaultAlt(CGdUiPaletteSet* self, CGdUiPalette* palette)
    {
    }

    internal static unsafe void OnPaletteSetDefault(CGdUiPaletteSet* self, CGdUiPaletteSet.GdUiTitleBarLocation location)
    {
    }

    internal static unsafe void OnDockBarDefault(CGdUiDockControlBar* self, uint value, tagRECT* rect)
    {
    }

    internal static unsafe void OnDockBarDefault(CGdUiDockControlBar* self, CRect* rect, int first, int second)
    {
    }

    internal static unsafe void DoDataExchangeDefault(CWnd* self, CDataExchange* pDX)
    {
    }

    /// <summary>
    /// CopyRect fills self, viewed as tagRECT, from lpSrcRect. ToRect relies on the same shared
    /// layout.
    /// </summary>
    internal static unsafe CRect* InitRect(CRect* self, tagRECT* lpSrcRect)
    {
        CopyRect((tagRECT*)self, lpSrcRect);
        return self;
    }

    internal static unsafe tagRECT* ToRect(CRect* self)
    {
        return (tagRECT*)self;
    }

    /// <summary>
    /// Ignores the type and size arguments and only passes self to grv. OnShowWindowDefault below
    /// does the same.
    /// </summary>
    internal static unsafe void OnSizeDefault(CWnd* self, uint nType, int cx, int cy)
    {
        grv(self);
    }

    /// <summary>
    /// Forwards unchanged to GetClassNameW and returns its result.
    /// </summary>
    internal static unsafe int GetClassName(HWND__* hWnd, char* lpClassName, int nMaxCount)
    {
        return GetClassNameW(hWnd, lpClassName, nMaxCount);
    }

    internal static unsafe void OnShowWindowDefault(CWnd* self, int bShow, uint nStatus)
    {
        grv(self);
    }

    internal static unsafe void* AllocateMemory(ulong nSize)
    {
        return @new(nSize);
    }

    /// <summary>
    /// Builds the string through gfy and returns its result.
    /// </summary>
    internal static unsafe GcString* InitGcString(GcString* self, char* pwsz)
    {
        return gfy(self, pwsz);
    }

    /// <summary>
    /// Uses the same handle scheme as the palette-set helpers: get, free-and-zero, copy into a new
    /// handle, and allocate from an object.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe NordaRia.Windows.StatusBarItem GetStatusBarItem(amq* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        return (NordaRia.Windows.StatusBarItem)handle.Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeStatusBarItemHandle(amq* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(long*)self = 0L;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe amq* AssignStatusBarItemHandle(amq* self, amq* r)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)r);
        IntPtr intPtr2;
        GCHandle handle = (GCHandle)intPtr;
        intPtr2 = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(handle.Target);
        *(long*)self = (long)intPtr2.ToPointer();
        return self;
    }

    internal static unsafe amq* AssignStatusBarItemHandle(amq* self, NordaRia.Windows.StatusBarItem t)
    {
        IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    /// <summary>
    /// Reads the GCHandle address from amr's first field and casts its target to TrayItem,
    /// following the pattern of GetStatusBarItem.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe NordaRia.Windows.TrayItem GetTrayItem(amr* self)
    {
        IntPtr intPtr = new System.IntPtr(*(long*)self);
        GCHandle handle = (GCHandle)intPtr;
        return (NordaRia.Windows.TrayItem)handle.Target;
    }
}
