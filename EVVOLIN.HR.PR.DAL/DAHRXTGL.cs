/*
 * Writes payroll field definitions into the HR data dictionary, and creates voucher templates,
 * through late-bound HR components. Add, Modify and Delete each put one dictionary item into a new
 * collection and pass it to the shared clsDBOpt instance, which the constructor initialises with
 * the login and connection. Add builds the item from scratch, while Modify and Delete first load
 * the stored item for that table and code and then overlay the element's values through
 * BuildField. Failures come back as a Result carrying the exception text.
 */
using System;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.Reflection;

namespace EVVOLIN.HR.PR.DAL
{
    public class DAHRXTGL
    {
        /// <summary>
        /// Added to the display order of Item elements; for example, DisplayOrder 3 becomes
        /// ShowOrder 5003, which sorts after any other element whose order is below 5000.
        /// </summary>
        private const int _conItemDisplayOrder = 5000;

      
       
        /// <summary>
        /// Shared dictionary operator that Add, Modify and Delete all run through.
        /// </summary>
        private ReflectionBinding _oHRXTGL = new ReflectionBinding("UfHrXTGL.clsDBOpt", true);

        public DAHRXTGL()
        {
            object oU8Login = MngDataAccess.U8Login;
            ADODB.Connection oU8Cnn = MngDataAccess.U8Cnn;
            _oHRXTGL.InvokeMethodVoid("Init1", oU8Login, oU8Cnn);
        }
        public EVVOLIN.HR.PR.Model.Result UpdateHRVoucher(string cardNumber)
        {
            EVVOLIN.HR.PR.Model.Result _rs = new Result();

            // Declared before the try so the catch can include it in the failure message.
            object _errMsg = "";
            try
            {
                // A new voucher bus is created and initialised on every call.
                ReflectionBinding _hrVoucher = new ReflectionBinding("HRVouchBus.IHRVouchBus", true);
                object oU8Login = MngDataAccess.U8Login;
                _hrVoucher.InvokeMethodVoid("init", oU8Login);

                WADescription SubProperty = new WADescription();

                ReflectionBinding clsVouchSet = new ReflectionBinding("HRVouchBus.clsVoucherSet", false);
                // The wrapper takes the bus's VoucherSet object, so the template is created on
                // that bus's own voucher set.
                clsVouchSet.ClassValue = _hrVoucher.GetProperty("VoucherSet");

                // SubID and SubName come from a freshly constructed WADescription.
                clsVouchSet.InvokeMethodVoid("CreateVoucherTemplate", cardNumber, SubProperty.SubID, SubProperty.SubName, _errMsg);

            }
            catch (Exception ex)
            {
                _rs.Success = false;
                _rs.ExceptionMsg = "创建单据模版失败 UpdateHRVoucher,IHRVouchBusClass返回错误信息：" + _errMsg.ToString() + " Exception：" + ex.Message;
                return _rs;
            }
            _rs.Success = true;
            return _rs;
        }
        public Result AddField(PRFieldBaseClass ele,string tableCode)
        {
            Result _rs = new Result();
            try
            {
                // The invoke result is unboxed to bool, so a null or non-bool result throws and is
                // reported as a failure.
                _rs.Success = (bool)_oHRXTGL.InvokeMethod("Add", AddFldToFlds(tableCode, ele).ClassValue, true);
            }
            catch (Exception ex)
            {
                _rs.Success = false;
                _rs.ExceptionMsg = "更新数据字典失败 AddField " + ex.Message;
                return _rs;
            }
            return _rs;
        }

        public Result ModifyField(PRFieldBaseClass ele, string tableCode)
        {
            Result _rs = new Result();
            try
            {
                // Loading the stored item first lets properties that BuildField leaves alone keep
                // their dictionary values.
                _rs.Success = (bool)_oHRXTGL.InvokeMethod("Modify", AddFldToFlds(tableCode, ele, LoadField(tableCode, ele.Code)).ClassValue, true);
            }
            catch (Exception ex)
            {
                _rs.Success = false;
                _rs.ExceptionMsg = "更新数据字典失败 ModifyField " + ex.Message;
                return _rs;
            }
            return _rs;
        }

        public Result DeleteField(PRFieldBaseClass ele, string tableCode)
        {
            Result _rs = new Result();
            try
            {
                // Deletes the loaded dictionary item after BuildField has overlaid the element's
                // values onto it.
                _rs.Success = (bool)_oHRXTGL.InvokeMethod("Delete", AddFldToFlds(tableCode, ele, LoadField(tableCode, ele.Code)).ClassValue, true);
            }
            catch (Exception ex)
            {
                _rs.Success = false;
                _rs.ExceptionMsg = "更新数据字典失败 DeleteField " + ex.Message;
                return _rs;
            }
            return _rs;
        }

        private ReflectionBinding AddFldToFlds(string tableCode, PRFieldBaseClass ele)
        {
            try
            {
                ReflectionBinding _clsHRSysItemDicts = new ReflectionBinding("UfHrXTGL.clsHrSysItemDicts", true);
                ReflectionBinding _clsHRSysItemDict = new ReflectionBinding("UfHrXTGL.clsHrSysItemDict", true);
                BuildField(tableCode, ref _clsHRSysItemDict, ele);
                // The collection key is the table code, a dot and the item code, as in "T1.F1". On
                // a new item, ItemCode is set only when Operate is Add.
                _clsHRSysItemDicts.InvokeMethodVoid("AddItem", _clsHRSysItemDict.ClassValue, tableCode + "." + _clsHRSysItemDict.GetProperty("ItemCode"));
                return _clsHRSysItemDicts;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private ReflectionBinding AddFldToFlds(string tableCode, PRFieldBaseClass ele, ReflectionBinding fld)
        {
            try
            {
                ReflectionBinding _clsHRSysItemDicts = new ReflectionBinding("UfHrXTGL.clsHrSysItemDicts", true);
               
                BuildField(tableCode, ref fld, ele);
                _clsHRSysItemDicts.InvokeMethodVoid("AddItem", fld.ClassValue, tableCode + "." + fld.GetProperty("ItemCode"));
                return _clsHRSysItemDicts;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ReflectionBinding LoadField(string tableCode, string eleCode)
        {
            ReflectionBinding _clsHRSysItemDicts = new ReflectionBinding("UfHrXTGL.clsHrSysItemDicts", true);
            try
            {
                // Quotes in both codes are doubled before they go into the SQL text, and null
                // codes become empty strings.
                _clsHRSysItemDicts.InvokeMethodVoid("Load", "select * from hr_sys_itemdict where ctablecode = '" + (tableCode ?? "").Replace("'", "''") + "' and citemcode = '" + (eleCode ?? "").Replace("'", "''") + "'");
                ReflectionBinding _clsHRSysItemDict = new ReflectionBinding("UfHrXTGL.clsHrSysItemDict", true);
                // Takes the first loaded item, at index 1, from the collection.
                _clsHRSysItemDict.ClassValue = _clsHRSysItemDicts.GetProperty("Item", 1);
                return _clsHRSysItemDict;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void BuildField(string tableCode, ref ReflectionBinding fld, PRFieldBaseClass ele)
        {
            fld.SetProperty("itemname", ele.Name);
            fld.SetProperty("Description", ele.Name);
            fld.SetProperty("ReferenceObj", ele.RefObject);
            // Item elements get the 5000 offset, so they are ordered after ordinary fields.
            if (ele.EleType == (int)ElementType.Item)
                fld.SetProperty("ShowOrder", ele.DisplayOrder + _conItemDisplayOrder);
            else
                fld.SetProperty("ShowOrder", ele.DisplayOrder);
            fld.SetProperty("itemlen", ele.DataLength);
            fld.SetProperty("itemdec", ele.DataDec);
            // Shown when IsUsed is 1 or the element is an Item; every other case is hidden.
            if (ele.IsUsed == 1 || ele.EleType == (int)ElementType.Item)
                fld.SetProperty("Display", 1);
            else
                fld.SetProperty("Display", 0);

            // Identity, data type and flags are written only for new elements; for Modify and
            // Delete they stay as loaded from the dictionary.
            if (ele.Operate == OperateType.Add)
            {
                fld.SetProperty("TableCode", tableCode);
                fld.SetProperty("ItemCode", ele.Code);
                fld.SetProperty("itemtype", ele.DataType);
                fld.SetProperty("rflag", 0);
                fld.SetProperty("nflag", 0);
                fld.SetProperty("sFlag", 1);
                fld.SetProperty("LastLevelFalg", 0);
            }
        }
    }
}
