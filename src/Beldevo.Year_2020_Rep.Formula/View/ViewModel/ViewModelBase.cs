/*
 * Adds per-property validation messages on top of ModelBase through IDataErrorInfo, storing one
 * message per property name in a dictionary that ignores case. Writing through the indexer or
 * SetDataError stores a message, while a null or empty value or ClearDataError removes it. Reading
 * the indexer returns the stored message or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Beldevo.Year_2020_Rep.Formula.View.ViewModel
{
    /// <summary>
    /// 标准的ViewModel使用  GalaSoft.MvvmLight.WPF4.dll
    /// </summary>
    public class ViewModelBase:ModelBase,IDataErrorInfo
    {
        /// <summary>
        /// 错误提示
        /// </summary>
        private Dictionary<string, string> ErrorDic;

        public ViewModelBase()
        {
            // OrdinalIgnoreCase makes "Name" and "name" share one entry.
            ErrorDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private string _Error;

        public string Error
        {
            get { return _Error; }
        }

        /// <summary>
        /// 错误信息返回
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                if (ErrorDic.ContainsKey(columnName))
                {
                    return ErrorDic[columnName];
                }
                return null;
            }
            set
            {
                // None of these paths raise PropertyChanged.
                if (!string.IsNullOrEmpty(value))
                    SetDataError( columnName, value);
                else
                    ClearDataError(columnName);
            }
        }

        /// <summary>
        /// 设置异常
        /// </summary>
        /// <param name="columnName"></param>
        public void SetDataError(string columnName, string error)
        {
            // Setting an existing name replaces its message, so each property holds at most one.
            if (ErrorDic.ContainsKey(columnName))
            {
                ErrorDic[columnName] = error;
            }
            else
                ErrorDic.Add(columnName, error);
        }

        /// <summary>
        /// 清除异常
        /// </summary>
        /// <param name="columnName"></param>
        public void ClearDataError(string columnName)
        {
            // Clearing a name that has no message does nothing.
            if (ErrorDic.ContainsKey(columnName))
                ErrorDic.Remove(columnName);
        }
    }
}
