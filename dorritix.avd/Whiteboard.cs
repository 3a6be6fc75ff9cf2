/*
 * Holds whiteboard settings in managed form, with string fields for ids, title, description and
 * background file, plus display sizes, window handles, toolbar flags and a colour.
 */
using System;

namespace dorritix.avd
{
    public struct Whiteboard
    {
        public System.String boardId;
        public System.String ownId;
        public System.String title;
        public System.String description;
        public System.String filenamebkg;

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
        /** 是否使用工具栏图片*/
        public bool usetoolbarimg;
        public TColor clr;

        /// <summary>
        /// Zeroes the sizes and wndid, turns the toolbar on and applies TColor.Init. The strings,
        /// parentid and usetoolbarimg keep their current values.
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
