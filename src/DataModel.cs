/*
 * Holds one translation row: the English Key, the Chinese Value, a display Group, and a Type that
 * says whether it targets the main or the render script. RepeatCount holds a count written there
 * by the occurrence check.
 */
using System;

namespace GithubDesktopZhTool
{
    public class DataModel
    {
        public DataModel(string key,string value,string group,string type = Type_Main)
        {
            Key = key;
            Value = value;
            Group = group;
            Type = type;
        }

        /// <summary>
        /// 英文
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 中文
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 分组
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// 修改类型main:主菜单,render:渲染
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 重复次数
        /// </summary>
        public string RepeatCount { get; set; }


        /// <summary>
        /// These strings are written verbatim as the fourth field of each data file line; the
        /// constructor defaults Type to main.
        /// </summary>
        public const string Type_Main = "main";
        public const string Type_Render = "render";
    }
}
