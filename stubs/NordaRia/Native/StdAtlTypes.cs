// Stands in for the CAD host's native side (C++ runtime): C++ standard library, ATL, MSXML and GDI+ types as opaque structs.
namespace std
{
internal struct xw { internal struct _Bxty { } }
internal struct cs { internal struct _Copy_tag { } }
internal struct _One_then_variadic_args_t { }
internal struct cc { }
internal struct cr { }
internal struct rs { }
internal struct ug { }
internal struct xo { }
internal struct xs { }
internal struct xy { }
internal struct xz { }
internal struct yb { }
internal struct yc { }
internal struct yd { }
internal struct yg { }
internal struct yl { }
internal struct ym { }
internal struct yn { }
internal struct yo { }
internal struct _Container_base0 { }
internal struct _Container_base12 { }
internal struct _Iterator_base0 { }
internal struct _Iterator_base12 { }
internal struct _Zero_then_variadic_args_t { }
internal struct exception_ptr { }
}
namespace ATL
{
internal struct aab { }
internal struct aad { }
internal struct aaf { }
internal struct aah { }
internal struct aaj { }
internal struct aal { }
internal struct aan { }
internal struct dz { }
internal struct xa { }
internal struct yv { }
internal struct yx { }
internal struct yz { }
internal struct zb { }
internal struct zd { }
internal struct zf { }
internal struct zh { }
internal struct zj { }
internal struct zl { }
internal struct zn { }
internal struct zp { }
internal struct zr { }
internal struct zt { }
internal struct zv { }
internal struct zx { }
internal struct zz { }
}
namespace ATL.ATLImplementationDetails
{
internal struct CAtlReleaseManagedClassFactories { }
}
namespace MSXML2
{
internal struct IXMLDOMDocument { }
internal struct IXMLDOMElement { }
internal struct IXMLDOMNamedNodeMap { }
internal struct IXMLDOMNode { }
internal struct IXMLDOMNodeList { }
}
namespace Gdiplus
{
internal struct GraphicsPath { }
}
