/*
 * Defines an RGBA colour and an interop-friendly whiteboard layout. TWhiteboard stores its text as
 * fixed-length byte arrays that marshal inline, and its Init uses TColor.Init for the default
 * colour.
 */
using System;

namespace dorritix.avd
{
    public struct TColor
    {
        /** 红*/
        public byte r;
        /** 绿*/
        public byte g;
        /** 蓝*/
        public byte b;
        /** 透明度*/
        public byte a;

        public void setColor(byte _r, byte _g, byte _b, byte _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        /// <summary>
        /// Sets r, g and b to 254 and a to 100; both whiteboard structs call this from their Init.
        /// </summary>
        public void Init()
        {
            r = 254;
            g = 254;
            b = 254;
            a = 100;
        }
}

    public struct TWhiteboard
    {
        public TColor clr;
        /// <summary>
        /// ByValArray with SizeConst embeds the array inline in the native layout, 128 bytes here
        /// and MAX_DEF.Max_UserId bytes for ownId.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] boardId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = MAX_DEF.Max_UserId)]
        public byte[] ownId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] title;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] description;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] filenamebkg;
        /** 白板宽度*/
        public UInt32 width;
        /** 白板高度*/
        public UInt32 height;
        /** 显示白板高度*/
        public UInt32 displayheight;
        /** 显示白板宽度*/
        public UInt32 displaywidth;
        /** 白板句柄，由白板模块分配，调用方负责管理，保证唯一性*/
        public UInt32 wndid;
        /** 父窗口句柄*/
        public UInt32 parentid;
        /** 是否显示白板工具栏*/
        public bool toolbar;

        /// <summary>
        /// Resets sizes, wndid, toolbar and colour only; parentid and the byte arrays keep whatever
        /// they held.
        /// </summary>
        public void Init()
        {
            width = 0;
            height = 0;
            displayheight = 0;
            displaywidth = 0;
            wndid = 0;
            toolbar = true;
            clr.Init();
        }
    }
}
