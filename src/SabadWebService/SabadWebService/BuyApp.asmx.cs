/*
 * Exposes an ASMX web service in which most web methods pass their arguments to one named stored
 * procedure through the shared RunCommandFromDB helper and return the resulting DataTable as JSON
 * text from JsonTools. Each method creates a fresh Cls_Result and passes it by reference into the
 * procedure call. On any exception a method fills that object's State, ErrLog and ErrMsg and
 * returns a serialized blank string instead of data. A few methods do more than pass arguments
 * through: GetHomeList runs one procedure three times and merges the tables, CreateStore runs a
 * second procedure once for each row the first returns, Search and GoodByFilter rewrite one input
 * before the call, json only parses text, and SendSms sends a text message instead of querying the
 * database. Nothing is carried between calls except the helper objects created along with the
 * class.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using PARSGREEN.API_ContactService;
using PARSGREEN.API_SendSMS;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace BuyAppWebService
{
    /// <summary>
    /// The Namespace value is the XML namespace used for this service's SOAP messages and WSDL. The
    /// binding attribute declares WS-I Basic Profile 1.1 conformance, and ToolboxItem(false) keeps
    /// the class out of the designer toolbox.
    /// </summary>
    [WebService(Namespace = "http://shop.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class BuyApp : System.Web.Services.WebService
    {
        /// <summary>
        /// Database gateway for every stored-procedure call below. Each call asks for the DataTable
        /// return type and casts the object result to DataTable, so a procedure that produced
        /// another kind of result would fail that cast inside the try and end in the catch.
        /// </summary>
        RunCommandFromDB runCmd = new RunCommandFromDB(1);
        /// <summary>
        /// SMS client, used only by SendSms to deliver an activation code to a single number.
        /// </summary>
        SendSMS send = new SendSMS();
        ContactService addgroupcontact = new ContactService();
      

        /*****************************************************************************************************/
        /// <summary>
        /// بررسی ورژن های جدید
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>        
        ///**********
        // version => ورژن فعلی موبایل نال یا خالی نباشد
        /// ***************************
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = false)]
        private string CheckNewVersion(string version)
        {
            // Parsing runs before the try block. A null version throws ArgumentNullException and
            // non-numeric text throws FormatException straight to the caller, so neither reaches
            // the blank fallback result. float.Parse also follows the server's current culture, so
            // text such as 1.5 can fail to parse where the decimal separator is a comma.
            float iver = float.Parse(version);
            // Status holder that is handed by reference to RunStoredProcedure and filled with
            // error details in the catch block. It never becomes part of the returned string, so a
            // caller sees only the table JSON or the blank fallback.
            Cls_Result res = new Cls_Result();
            try
            {
                // The version goes to SabadVersion as the original string. The procedure's table
                // is serialized directly, so the response has whatever columns and rows the
                // procedure returns, including an empty table.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadVersion"
                                                                 , new string[] { "version" }
                                                                 , new object[] { version }
                                                                 , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // State -1 marks the failure, ErrLog keeps the exception message and ErrMsg holds
                // a fixed Persian message. The same three assignments appear in every catch block
                // below.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // Returned only when something inside the try threw. Here it is a JSON-serialized
            // single space; Search, GetHomeList and the methods from ImagesInStore onward
            // serialize an empty string instead, so the failure value a client sees depends on the
            // method.
            return JsonTools.SerializeObject(" ");

        }
        /*****************************************************************************************************/
        /// <summary>
        ///جست و جو در کل جدول برای به دست آوردن نتایج مورد نظر
        /// </summary>
        /// <param name="text"></param>
        /// ******
        /// text => الزامی _ متن برای جست و جو 
        /// type => الزامی _  نوع جست و جو 
        /// 0 = > جست و جو بین فروشگاه ها و تنها برای فروشنده
        /// 1 = > جست و جو در همه پیشنهادات و تنها برای مشتری
        /// twId => در صورت عدم وجود تمام شهر ها به عنوان ورودی ارسال میگردد 
        /// ***************************
        [WebMethod]
        public string Search(int Offset, string text, int type, int twId)
        {
            // A missing city arrives as 0 and is changed to -1 before it reaches PrSearch. For
            // example, Search(0, "shoe", 1, 0) sends twId -1, while every other value, negative
            // ones included, is passed on unchanged.
            if (twId == 0) twId = -1;

            // A fresh holder for each request, so a failure recorded during one call cannot carry
            // over to another.
            Cls_Result res = new Cls_Result();
            try
            {
                // Names and values are given as two parallel arrays, matched position by position
                // at this call site: Offset, text, type and twId in that order. type is passed on
                // without a range check, so values other than 0 and 1 still reach the procedure.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrSearch"
                                                            , new string[] { "Offset", "text", "type", "twId" }
                                                            , new object[] { Offset, text, type, twId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure, including a null or unexpected result from the procedure, lands
                // here. The text searched for plays no part in the reply.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // Search serializes an empty string here, not the single space most of the other
            // methods use.
            return JsonTools.SerializeObject("");
        }
        /*****************************************************************************************************/
        /// <summary>
        ///لیست پیشنهاد های خاص برای صفحه شروع
        /// </summary>
        /// <param name="twId"></param>
        /// ******
        /// twId => در صورت عدم وجود تمام شهر ها به عنوان ورودی ارسال میگردد 
        /// ***************************
        [WebMethod]
        public string GetHomeList(int twId)
        {
            // One holder is passed by reference to all three procedure calls below. Anything one
            // call sets on it can be overwritten by the next.
            Cls_Result res = new Cls_Result();
            try
            {
                // First of three calls to the same procedure that differ only in type. Type 0
                // becomes MallList, 1 becomes StoreList and 2 becomes OffList. twId is passed as
                // given, without the 0-to-minus-one rewrite that Search applies.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrGetHomeList"
                                                                , new string[] { "twId", "type" }
                                                                , new object[] { twId, 0 }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);
                // Runs only after the type 0 call has returned. An exception in any of the three
                // calls skips the remaining calls and the merge.
                DataTable tbl2 = (DataTable)runCmd.RunStoredProcedure("PrGetHomeList"
                                                                , new string[] { "twId", "type" }
                                                                , new object[] { twId, 1 }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);
                // The type 2 call, whose table ends up under OffList.
                DataTable tbl3 = (DataTable)runCmd.RunStoredProcedure("PrGetHomeList"
                                                                , new string[] { "twId", "type" }
                                                                , new object[] { twId, 2 }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);
                // Each table is serialized to JSON text and parsed back into a token, so it nests
                // in the reply as real JSON and not as an escaped string. For twId 5 the reply is
                // one object with the keys MallList, StoreList and OffList, holding the tables for
                // types 0, 1 and 2. If the serialized text is not valid JSON, JToken.Parse throws
                // and the catch takes over.
                JObject ret = new JObject();
                // JObject.Add throws on a duplicate key, so each of the three names can be added
                // only once.
                ret.Add("MallList", JToken.Parse(JsonTools.SerializeDataTable(tbl)));
                ret.Add("StoreList", JToken.Parse(JsonTools.SerializeDataTable(tbl2)));
                ret.Add("OffList", JToken.Parse(JsonTools.SerializeDataTable(tbl3)));



                // JToken.ToString() with no arguments writes indented JSON, so the whitespace of
                // this reply can differ from the other methods, which return JsonTools output
                // directly.
                return ret.ToString();




            }
            catch (Exception ex)
            {
                // When this runs, the combined object is never returned, even if one or two of the
                // three calls had already succeeded.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // A failure returns a serialized empty string in place of the three-key object, so a
            // client cannot read MallList and the other keys from it.
            return JsonTools.SerializeObject("");
            }
        /*****************************************************************************************************/
        /// <summary>
        ///// لیست شهر ها
        /// </summary>
        /// ******
        /// ***************************
        /// ***Done***
        [WebMethod]
        public string TownList()
        {
            // Same status-holder pattern as the other methods. TownList takes no input, so only
            // the procedure or the connection can fail here.
            Cls_Result res = new Cls_Result();
            try
            {
                // No parameters are needed, so empty name and value arrays are passed, and
                // PrTownList alone decides which towns are listed and in what order.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrTownList"
                                                                , new string[] { }
                                                                , new object[] { }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Catches failures from the procedure call and from serialization alike. The
                // caller cannot tell which one happened.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************************************************************/
        /// <summary>
        ///// پیدا کردن امکانات وابسته به فروشگاه 
        /// </summary>
        /// <param name="srvId"></param>
        /// ******
        /// srvId => الزامی _ شماره فروشگاه
        /// ***************************
        /// ***Done***
        [WebMethod]
        private string BuyGetAddressFromService(int srvId)
        {
            // Holder for this call's status. It is filled with error details only if the try
            // throws.
            Cls_Result res = new Cls_Result();
            try
            {
                // srvId goes to SabadGetAddressFromService without a range check. Zero, a negative
                // number or an unknown id simply returns whatever table the procedure produces for
                // it.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadGetAddressFromService"
                                                            , new string[] { "srvId" }
                                                            , new object[] { srvId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Reached on any exception from the procedure call or from the serialization.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space, the same as most neighbouring
            // methods.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************************************************************/
        /// <summary>
        ///// لیست فروشگاه های زیر یک مرکز خرید
        /// </summary>
        /// <param name="MallId"></param>
        /// ******
        /// MallId => الزامی _ شماره مرکز خرید
        /// Offset => الزامی _ صفحه بندی
        /// ***************************
        /// ***Done***
        [WebMethod]
        public string StoreInMall(int MallId, int Offset)
        {
            // Fresh holder; it does not take part in paging.
            Cls_Result res = new Cls_Result();
            try
            {
                // MallId and Offset are passed on unchecked. How Offset turns into a page of
                // stores, and what a negative Offset does, is decided entirely inside
                // PrStoreInMall.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrStoreInMall"
                                                                , new string[] { "MallId", "Offset" }
                                                                , new object[] { MallId, Offset }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // The same error handling as the other methods; the mall id is not part of the
                // reply.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");


        }
        /*****************************************************************************************************/
        /// <summary>
        ///// لیست پیشنهاد ها بر اساس فیلتر های ارائه شده
        /// </summary>
        /// <param name="twId"></param>
        /// <param name="MallId"></param>
        /// <param name="stId"></param>
        /// <param name="srvTypeId"></param>
        /// <param name="Offset"></param>
        /// ******
        /// twId => الزامی _ شماره شهر
        /// MallId => الزامی _ شماره مرکز خرید
        /// stId => الزامی _ شماره فروشگاه
        /// srvTypeId => الزامی _ نوع فروشگاه
        /// Offset => الزامی _ صفحه بندی
        /// ***************************
        /// ***Done***
        [WebMethod]
        public string GoodByFilter(int twId, int MallId, int stId, int srvTypeId, int Offset)
        {
            // Created before the srvTypeId rewrite that follows; that rewrite cannot throw, so
            // nothing needs to be caught there.
            Cls_Result res = new Cls_Result();
            // A store-type filter of 2 is sent to PrGoodByFilter as 0. For example,
            // GoodByFilter(3, 0, 0, 2, 0) queries with srvTypeId 0, and every value other than 2
            // is passed on as given. GetServicesId does not make this rewrite.
            if (srvTypeId == 2) srvTypeId = 0;
            try
            {
                // All five filters go in one call. twId, MallId and stId are not rewritten here
                // even when they are 0, so how 0 is read is up to the procedure.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrGoodByFilter"
                                                            , new string[] { "twId", "MallId", "stId", "srvTypeId", "Offset" }
                                                            , new object[] { twId, MallId, stId, srvTypeId, Offset }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Catches procedure and serialization failures alike.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /*****************************************************************************************************/
        /// <summary>
        ///// لیست  فروشگاه های مرتبط با این شماره تلفن
        /// </summary>
        /// <param name="Mobile"></param>
        /// ******
        /// Mobile => الزامی _ شماره موبایل مورد نظر
        /// srvTypeId => نوع فروشگاه
        /// Offset => الزامی _ صفحه بندی
        /// ***************************
        /// ***Done***
        [WebMethod]
        private string BuyGetServicefPrExhibator(string Mobile, int srvTypeId, int Offset)
        {
            // Fresh holder, handed by reference to the single call below.
            Cls_Result res = new Cls_Result();
            try
            {
                // Mobile is passed as plain text without any format check. The procedure name
                // SabadGetServicePrExhibator is spelled differently from this method's name, so a
                // text search for one will not find the other.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadGetServicePrExhibator"
                                                            , new string[] { "Mobile", "srvTypeId", "Offset" }
                                                            , new object[] { Mobile, srvTypeId, Offset }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // An empty or null Mobile is not rejected earlier; any error it causes in the
                // procedure call ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /*****************************************************************************************************/
        /// <summary>
        ///// پیگیری فروشگاه از جانب کاربر
        /// </summary>
        /// <param name="StId"></param>
        /// <param name="UserId"></param>
        /// ******
        /// StId => الزامی _ شماره فروشگاه
        /// UserId => الزامی _ شماره کاربر
        /// ***************************
        /// ***Done***
        [WebMethod]
        private string BuySetFollow(int StId, int UserId)
        {
            // Fresh holder, filled only on error.
            Cls_Result res = new Cls_Result();
            try
            {
                // Uses SabadSetFollow. The public SetFollow further down sends the same two values
                // to PrSetFollow, so the two follow paths write through different procedures.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadSetFollow"
                                                                , new string[] { "StId", "UserId" }
                                                                , new object[] { StId, UserId }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Reached on any exception from the call or from serialization.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /************************************************************************/
        /// <summary>
        ///// لیست فروشگاه های مورد علاقه کاربر
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="Offset"></param>
        /// ******
        /// UserId => الزامی _ شماره کاربر
        /// Offset => الزامی _ صفحه بندی
        /// ***************************
        /// ***Done***
        [WebMethod]
        public string GetFollowedGood(int userId, int Offset)
        {
            // Fresh holder for the paged lookup below.
            Cls_Result res = new Cls_Result();
            try
            {
                // The C# parameter is named userId, but only the string UserId in the name array
                // reaches the procedure, so renaming the C# parameter does not change the call.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrGetFollowedGood"
                                                                , new string[] { "UserId", "Offset" }
                                                                , new object[] { userId, Offset }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any error in the paged query ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /// <param name="Mobile"></param>
        /// ******
        /// Mobile => الزامی _ شماره موبایل
        /// ***************************
        /// ***Done***
        [WebMethod]
        private string GetBuyListInExhibitorPage(string Mobile)
        {
            // Fresh holder for the lookup by mobile number.
            Cls_Result res = new Cls_Result();
            try
            {
                // Calls MobGetBuyListInExhibitorPage with only the mobile number. There is no
                // Offset argument, so the procedure's whole result is serialized into one
                // response.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("MobGetBuyListInExhibitorPage"
                                                                , new string[] { "Mobile" }
                                                                , new object[] { Mobile }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Failures in the lookup or in serialization both end here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /*****************************************************************************************************/



        /*****************************************************************************************************/
        /// <summary>
        ///لیست فروشگاه های این شماره تلفن
        /// </summary>
        /// <param name="Mobile"></param>
        /// ******
        /// Mobile => الزامی _ شماره موبایل
        /// ***************************
        /// ***Done***
        [WebMethod]
        public string MyStores(string Mobile)
        {
            // Fresh holder for the lookup by mobile number.
            Cls_Result res = new Cls_Result();
            try
            {
                // Looks up stores by mobile number through PrMyStores. CreateStore and UpdateStore
                // send the same kind of value under the name Mobile.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrMyStores"
                                                                    , new string[] { "Mobile" }
                                                                    , new object[] { Mobile }
                                                                    , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any exception, including one from an unexpected result type, ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /// <summary>
        ///دسته بندی ها بر اساس فیلتر 
        /// </summary>
        /// <param name="catId"></param>
        /// <param name="farId"></param> 
        /// <param name="stId"></param>                
        /// <returns></returns>        
        ///**********
        ////حداقل یکی از مقادیر الزامی است
        /// catId => الزامی _ شماره دسته بندی
        /// farId => الزامی _ شماره نوع فروشگاه
        /// stId => الزامی _ شماره فروشگاه
        /// ***************************
        /// ***Done***
        [WebMethod]
        private string GetServicesId(int catId, int farId, int stId, int twId, int srvTypeId)
        {
            // Fresh holder for the filtered lookup.
            Cls_Result res = new Cls_Result();
            try
            {
                // All five ids are passed on unchanged, zeros included. Unlike GoodByFilter, a
                // srvTypeId of 2 is not rewritten before this call.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("MobGetServicesId"
                                                            , new string[] { "catId", "farId", "stId", "twId", "srvTypeId" }
                                                            , new object[] { catId, farId, stId, twId, srvTypeId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Errors from the call or from serialization are handled together.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }

        /// <summary>
        /// ایجاد فروشگاه 
        /// </summary>
        /// <param name="stId"></param>
        /// <param name="stName"></param>
        /// <param name="stCode"></param>
        ///<param name="stAddress"></param>
        ///<param name="stManager"></param>
        /// <param name="stDescription"></param>
        /// <param name="stTel"></param>        
        /// <param name="Mobile"></param>
        /// <param name="MallId"></param>
        ///<param name="img"></param>
        ///<param name="img1"></param>
        /// <param name="img2"></param>
        /// <param name="img3"></param>
        /// <returns></returns>
        /// *****
        /// stId => الزامی _ شماره فروشگاه      
        /// stName => الزامی _ نام فروشگاه    
        /// stCode => الزامی _ کد فروشگاه   
        /// stAddress => الزامی _ آدرس فروشگاه    
        /// stManager => الزامی _ نام مدیر فروشگاه    
        /// stDescription => الزامی _ توضیحات فروشگاه   
        /// stTel => الزامی _ تلفن تماس فروشگاه   
        /// Mobile => الزامی _ شماره موبایل   
        /// MallId => الزامی _ شماره مرکز خرید   
        /// img => الزامی _ عکس اول    
        /// img1 => الزامی _ عکس دوم    
        /// img2 => الزامی _ عکس سوم    
        /// img3 => الزامی _ عکس چهارم    
        /// ********************
        /// ********Done******
        [WebMethod]
        public string CreateStore(int stId,
                                    string stName,
                                    string stCode,
                                    string stAddress,
                                    string stManager,
                                    string stDescription,
                                    string stTel,
                                    string Mobile,
                                    int MallId, string img, string img1, string img2, string img3)
        {
            // A single holder is shared by the create call and by every image call in the loop, so
            // later calls can overwrite what earlier ones set on it.
            Cls_Result res = new Cls_Result();
            try
            {
                // Starts as null and is replaced by the result of each PrSetStoreImages call. If
                // PrCreateStore returns no rows, the loop never runs and null is what gets handed
                // to the serializer.
                DataTable tbl = null;
                // First step: PrCreateStore receives the nine store fields but none of the images.
                // The images are attached afterwards, once for each row this call returns.
                DataTable dt = (DataTable)runCmd.RunStoredProcedure("PrCreateStore"
                                                            , new string[] { "stId", "stName", "stCode", "stAddress", "stManager", "stDescription", "stTel", "Mobile", "MallId" }
                                                            , new object[] { stId, stName, stCode, stAddress, stManager, stDescription, stTel, Mobile, MallId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);
                // The table is turned into JSON text and parsed back, so each row can be read by
                // column name. JArray.Parse throws, and the catch takes over, if the serialized
                // text is not a JSON array.
                JArray ja = JArray.Parse(JsonTools.SerializeDataTable(dt));
                // The foreach cast requires every array element to be a JSON object. Each row's id
                // starts one image call: two returned rows mean two PrSetStoreImages calls with
                // the same four images, and only the second call's table is returned.
                foreach (JObject jo in ja)
                {
                    // The id is sent as the string form of its JSON token. A row with no id column
                    // makes GetValue return null and ToString throw, which ends in the catch after
                    // PrCreateStore has already run.
                    tbl = (DataTable)runCmd.RunStoredProcedure("PrSetStoreImages"
                                                                , new string[] { "id", "img", "img1", "img2", "img3" }
                                                                , new object[] { jo.GetValue("id").ToString(), img, img1, img2, img3 }
                                                                , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);
                }

                //output
                return JsonTools.SerializeDataTable(tbl);
            }


            catch (Exception ex)
            {
                // A failure here can come after the store row was written but before its images
                // were, because the two steps are separate procedure calls.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// ایجاد فروشگاه 
        /// </summary>
        /// <param name="stId"></param>
        /// <param name="stName"></param>
        /// <param name="stCode"></param>
        ///<param name="stAddress"></param>
        ///<param name="stManager"></param>
        /// <param name="stDescription"></param>
        /// <param name="stTel"></param>        
        /// <param name="Mobile"></param>
        /// <param name="MallId"></param>
        ///<param name="img"></param>
        /// <returns></returns>
        /// *****
        /// stId => الزامی _ شماره فروشگاه      
        /// stName => الزامی _ نام فروشگاه    
        /// stCode => الزامی _ کد فروشگاه   
        /// stAddress => الزامی _ آدرس فروشگاه    
        /// stManager => الزامی _ نام مدیر فروشگاه    
        /// stDescription => الزامی _ توضیحات فروشگاه   
        /// stTel => الزامی _ تلفن تماس فروشگاه   
        /// Mobile => الزامی _ شماره موبایل   
        /// MallId => الزامی _ شماره مرکز خرید   
        /// img => الزامی _ عکس فروشگاه    
        /// ********************
        /// ********Done******
        [WebMethod]
        public string UpdateStore(int stId,
                               string stName,
                               string stCode,
                               string stAddress,
                               string stManager,
                               string stDescription,
                               string stTel,
                               string Mobile,
                               int MallId, string img)
        {
            // Fresh holder for the single call below.
            Cls_Result res = new Cls_Result();
            try
            {
                // Calls PrCreateStore, the procedure CreateStore uses, but with ten parameters;
                // the tenth is the image under the name Image. There is no image step afterwards,
                // so the procedure's table is returned directly.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrCreateStore"
                                                            , new string[] { "stId", "stName", "stCode", "stAddress", "stManager", "stDescription", "stTel", "Mobile", "MallId", "Image" }
                                                            , new object[] { stId, stName, stCode, stAddress, stManager, stDescription, stTel, Mobile, MallId, img }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any exception from the procedure or from serialization ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// درخواست اضافه شدن مرکز خرید جدید
        /// </summary>
        /// <param name="twId"></param>    
        ///<param name="name"></param>
        /// <param name="address"></param>              
        /// <returns></returns>
        /// *****
        /// twId => الزامی _ شماره شهر    
        /// name => الزامی _ نام مرکز خرید   
        /// address => الزامی _ آدرس مرکز خرید   
        /// ********************
        /// ********Done******
        [WebMethod]
        public string RequestMall(int twId, string name, string address)
        {
            // Fresh holder for the mall request.
            Cls_Result res = new Cls_Result();
            try
            {
                // twId, name and address go to PrRequestMall as given. Empty or null strings are
                // not rejected on this side.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrRequestMall"
                                                            , new string[] { "twId", "name", "address" }
                                                            , new object[] { twId, name, address }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Failures are logged into the local holder only.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// ثبت کردن عکس در قسمت فروشگاه
        /// </summary>
        /// <param name="id"></param>    
        ///<param name="img"></param>
        /// <returns></returns>
        /// *****
        /// id => الزامی _ شماره فروشگاه    
        /// img=> الزامی _ نام تصویر   
        /// ********************
        /// ********Done******
        [WebMethod]
        public string SetStoreImage(int id, string img)
        {
            // Fresh holder for the single-image call.
            Cls_Result res = new Cls_Result();
            try
            {
                // Single-image counterpart to the four-image PrSetStoreImages call in CreateStore.
                // id is the store id, and img is passed through as text without being read or
                // checked here.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrSetStoreImage"
                                                            , new string[] { "id", "img" }
                                                            , new object[] { id, img }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any error in storing the image reference ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }

        /*****************************************************************************************************/
        /// <summary>
        /// ایجاد و بارگزاری یک پیشنهاد توسط فروشگاه
        /// </summary>
        /// <param name="Id"></param>
        ///<param name="Title"></param>
        /// <param name="EndDate"></param>
        ///<param name="BeforePrice"></param>
        ///<param name="Percent"></param>
        /// <param name="Description"></param>
        /// <param name="MallId"></param>        
        /// <param name="stId"></param>
        /// <param name="imgUrl"></param>              
        /// <returns></returns>
        /// *****
        /// Id => الزامی _ شماره فروشگاه فروشنده یک کالا   
        /// Title => الزامی _ عنوان کالا   
        /// EndDate => الزامی _ تاریخ پایان   
        /// BeforePrice => الزامی _ قیمت پیش از تخفیف    
        /// Percent => الزامی _ درصد تخفیف   
        /// Description => الزامی _ توضیحات و شرایط این فروش کالا   
        /// MallId => الزامی _ شماره مرکز خرید   
        /// stId => الزامی _ شماره فروشگاه فروشنده کالا   
        /// imgUrl => الزامی _ تصویر کالا    
        /// ********************
        /// ********Done******
        [WebMethod]
        public string AddOff(int Id, string Title, string EndDate, int BeforePrice, int Percent, string Description, int MallId, int stId, string imgUrl, string Mobile, string TransactionNum, string Paytime)
        {
            // Fresh holder for the offer insert.
            Cls_Result res = new Cls_Result();
            try
            {
                // Twelve names and twelve values, matched by position. EndDate and Paytime are
                // passed on as raw strings, so their date format is neither checked nor converted
                // here. BeforePrice and Percent are whole numbers only.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrAddGood"
                                                            , new string[] { "Id", "Title", "EndDate", "BeforePrice", "Percent", "Description", "MallId", "stId", "imgUrl", "Mobile", "TransactionNum", "Paytime" }
                                                            , new object[] { Id, Title, EndDate, BeforePrice, Percent, Description, MallId, stId, imgUrl, Mobile, TransactionNum, Paytime }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Errors from the insert or from serialization both end here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }

        /*****************************************************************************************************/
        /// <summary>
        ///  دریافت تبلیغات جدید
        /// </summary>
        /// <param name="twId"></param>               
        /// <returns></returns>
        /// *****
        /// twId => الزامی _ شماره شهر    
        /// ********************
        /// ********Done******
        [WebMethod]
        public string AdvList(int twId)
        {
            // Fresh holder for the advertisement lookup.
            Cls_Result res = new Cls_Result();
            try
            {
                // twId is passed without the 0-to-minus-one rewrite that Search applies, so 0
                // reaches PrAdvList as 0.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrAdvList"
                                                            , new string[] { "twId" }
                                                            , new object[] { twId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }

        /*****************************************************************************************************/
        /// <summary>
        /// پیدا کردن مراکز خرید برای قسمت فیلتر
        /// </summary>
        /// <param name="twId"></param>             
        /// <returns></returns>
        /// *****
        /// twId => الزامی _ شماره شهر    
        /// ********************
        /// ********Done******
        [WebMethod]
        public string MallForFilter(int twId)
        {
            // Fresh holder for the mall lookup.
            Cls_Result res = new Cls_Result();
            try
            {
                // PrMallForFilter receives only the city id, passed unchanged.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrMallForFilter"
                                                            , new string[] { "twId" }
                                                            , new object[] { twId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Catches procedure and serialization errors alike.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// تایید عکاسی از آدرس سایت خارج از دسترس
        /// </summary>
        /// <param name="stId"></param>                       
        /// <returns></returns>
        /// *****
        /// stId => الزامی _ شماره فروشگاه  
        /// ********************
        /// ********Done******
        [WebMethod]
        private string BuyViewUrlConfirm(int stId)
        {
            // Fresh holder for the confirmation call.
            Cls_Result res = new Cls_Result();
            try
            {
                // stId is passed to SabadViewUrlConfirm without any check.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadViewUrlConfirm"
                                                            , new string[] { "stId" }
                                                            , new object[] { stId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /// <summary>
        /// این متد برای تست بود
        /// </summary>
        /// <param name="js"></param>
        /// <returns></returns>
        [WebMethod]
        private string json(string js)
        {
            // Expects js to be a JSON array of objects. JArray.Parse throws on any other text, and
            // this method has no try block, so the exception reaches the caller.
            JArray ja = JArray.Parse(js);
            // Starts empty, so an empty array [] returns an empty string.
            string ret = "";
            // The cast throws InvalidCastException if any array element is not an object, for
            // example a bare number.
            foreach (JObject jo in ja)
            {
                // Each Title value is appended followed by five dashes:
                // [{"Title":"a"},{"Title":"b"}] gives a-----b-----. A missing Title makes GetValue
                // return null, which string concatenation treats as empty, so that object adds
                // only the dashes.
                ret += jo.GetValue("Title") + "-----";
            }

            // Returned as plain text, not passed through JsonTools.
            return ret;
        }

        /// <summary>
        /// حذف فروشگاه با شماره فروشگاه
        /// </summary>
        /// <param name="StId"></param>
        /// <returns></returns>
        /// ****
        /// StId => الزامی _ شماره فروشگاه
        /// *******
        [WebMethod]
        public string DeleteStore(int StId)
        {
            // Fresh holder for the delete call.
            Cls_Result res = new Cls_Result();
            try
            {
                // StId goes to PrDeleteStore as given. Whether any related offers or images are
                // removed as well is decided inside the procedure.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrDeleteStore"
                                                            , new string[] { "StId" }
                                                            , new object[] { StId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure in the delete ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /// <summary>
        /// حذف پیشنهاد با شماره پیشنهاد
        /// </summary>
        /// <param name="OffId"></param>
        /// <returns></returns>
        /// ****
        /// OffId => الزامی _ شماره پیشنهاد
        /// *******
        [WebMethod]
        public string DeleteGood(int OffId)
        {
            // Fresh holder for the delete call.
            Cls_Result res = new Cls_Result();
            try
            {
                // Takes an offer id, the same kind of value StoreOfGood and AddressOfGood take as
                // offId.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrDeleteGood"
                                                            , new string[] { "OffId" }
                                                            , new object[] { OffId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure in the delete ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }

        /*****************************************************************************************************/
        /// <summary>
        ///// پیدا کردن پیشنهاد های فعال برای یک فروشگاه
        /// </summary>
        /// <param name="Mobile"></param>
        /// ******
        /// Mobile => الزامی _ شماره موبایل
        /// ***************************
        [WebMethod]
        private string BuyMyOff(string Mobile)
        {
            // Fresh holder for the lookup by mobile number.
            Cls_Result res = new Cls_Result();
            try
            {
                // Looks offers up by mobile number, like MyStores, and not by store id.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadMyOff"
                                                            , new string[] { "Mobile" }
                                                            , new object[] { Mobile }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Errors from the call or from serialization are handled together.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /// <summary>
        /// پیداکردن با شماره
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        /// ****
        /// Id => الزامی _ شماره
        /// Type => الزامی _ نوع
        /// ***************************
        [WebMethod]
        private string FindById(int Id, int Type)
        {
            // Fresh holder for the lookup by id.
            Cls_Result res = new Cls_Result();
            try
            {
                // Id and Type are passed unchanged. What each Type value selects is decided inside
                // SabadGetById.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("SabadGetById"
                                                            , new string[] { "Id", "Type" }
                                                            , new object[] { Id, Type }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");

        }
        /*****************************************************************************************************/
        /// <summary>
        /// لیست تصویر های مرتبط با یک فروشگاه
        /// </summary>
        /// <param name="stId"></param>             
        /// <returns></returns>
        /// *****
        /// stId => الزامی _ شماره فروشگاه    
        /// ********************
        /// ********DONE******
        [WebMethod]
        public string ImagesInStore(int stId)
        {
            // Fresh holder for the image lookup.
            Cls_Result res = new Cls_Result();
            try
            {
                // Reads the images for one store id through PrImagesInStore, with no paging.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrImagesInStore"
                                                            , new string[] { "stId" }
                                                            , new object[] { stId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // From this method through GoodsInStore, the failure value is a serialized empty
            // string, not a single space.
            return JsonTools.SerializeObject("");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// پیگیری فروشگاه از جانب کاربر
        /// </summary>
        /// <param name="StId"></param>
        /// <param name="UserId"></param>
        /// ******
        /// StId => الزامی _ شماره فروشگاه
        /// UserId => الزامی _ شماره کاربر
        /// ***************************
        /// ***Done***
        [WebMethod]
        public string SetFollow(int stId, int userId)
        {
            // Fresh holder for the follow call.
            Cls_Result res = new Cls_Result();
            try
            {
                // The C# names are stId and userId, but the procedure receives them as stId and
                // UserId. Calling twice with the same pair sends the duplicate on to PrSetFollow,
                // which alone decides how to handle it.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrSetFollow"
                                                            , new string[] { "stId", "UserId" }
                                                            , new object[] { stId, userId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized empty string.
            return JsonTools.SerializeObject("");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// پیدا کردن فروشگاه مرتبط با یک پیشنهاد
        /// </summary>
        /// <param name="offId"></param>             
        /// <returns></returns>
        /// *****
        /// offId => الزامی _ شماره پیشنهاد   
        /// ********************
        /// ********Done******
        [WebMethod]
        public string StoreOfGood(int offId)
        {
            // Fresh holder for the lookup by offer id.
            Cls_Result res = new Cls_Result();
            try
            {
                // Resolves an offer id to its store through PrStoreOfGood. The offer id is passed
                // unchanged.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrStoreOfGood"
                                                            , new string[] { "offId" }
                                                            , new object[] { offId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized empty string.
            return JsonTools.SerializeObject("");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// پیدا کردن آدرس فروشگاه مرتبط با یک پیشنهاد
        /// </summary>
        /// <param name="offId"></param>             
        /// <returns></returns>
        /// *****
        /// offId => الزامی _ شماره پیشنهاد   
        /// ********************
        /// ********Done******
        [WebMethod]
        public string AddressOfGood(int offId)
        {
            // Fresh holder for the lookup by offer id.
            Cls_Result res = new Cls_Result();
            try
            {
                // Takes the same offId input as StoreOfGood but sends it to PrAddressOfGood.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrAddressOfGood"
                                                            , new string[] { "offId" }
                                                            , new object[] { offId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized empty string.
            return JsonTools.SerializeObject("");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// گزارش تخلف فروشگاه یا پیشنهاد
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>                    
        /// <param name="description"></param>             
        /// <returns></returns>
        /// *****
        /// id => الزامی _ شماره فروشگاه یا پیشنهاد
        /// type=> الزامی _  نوع : فروشگاه 1 یا پیشنهاد 2   
        /// description => الزامی _ توضیحات
        /// ********************
        /// ********Done******
        [WebMethod]
        public string SetAbuse(int id, int type, string description)
        {
            // Fresh holder for the report call.
            Cls_Result res = new Cls_Result();
            try
            {
                // type is passed on unchecked, so values other than the documented 1 and 2 still
                // reach PrSetAbuse. description is passed through as given, empty text included.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrSetAbuse"
                                                            , new string[] { "id", "type", "description" }
                                                            , new object[] { id, type, description }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized empty string.
            return JsonTools.SerializeObject("");
        }
        /*****************************************************************************************************/
        /// <summary>
        /// پیدا کردن همه پیشنهاد های مرتبط با یک فروشگاه
        /// </summary>
        /// <param name="stId"></param>             
        /// <returns></returns>
        /// *****
        /// stId => الزامی _ شماره فروشگاه   
        /// ********************
        /// ********Done******
        [WebMethod]
        public string GoodsInStore(int stId)
        {
            // Fresh holder for the store's offer list.
            Cls_Result res = new Cls_Result();
            try
            {
                // There is no Offset argument, unlike StoreInMall and GoodByFilter, so the store's
                // whole offer list comes back in one reply.
                DataTable tbl = (DataTable)runCmd.RunStoredProcedure("PrGoodsInStore"
                                                            , new string[] { "stId" }
                                                            , new object[] { stId }
                                                            , (int)RunCommandFromDB.ReturnType.DataTable, false, false, ref res);

                //output
                return JsonTools.SerializeDataTable(tbl);
            }
            catch (Exception ex)
            {
                // Any failure ends here.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }
            // The failure value is a serialized empty string.
            return JsonTools.SerializeObject("");
        }
        /****************************************************/
        /// <summary>
        /// ارسال پیامک
        /// </summary>
        /// <param name="Mobile"></param>
        /// <param name="Code"></param>             
        /// <returns></returns>
        /// *****
        /// Mobile => الزامی _ شماره موبایلی که باید پیامک به آن ارسال گردد  
        /// Code => الزامی _ کد فعال سازی 
        /// ********************
        /// ********Done******
        [WebMethod]
        public string SendSms(string Mobile, string Code)
        {
            // Created only so the catch block can record the error. It is not returned on either
            // path.
            Cls_Result res = new Cls_Result();

            try
            {
                // Count and failedMobileNumbers are passed by ref, so the SMS client can set them.
                // Nothing reads them afterwards, so they have no effect on the reply.
                int Count = 0;
                string[] failedMobileNumbers = null;
                // The message is a fixed Persian prefix followed directly by Code, with no space:
                // for Code 1234 the digits come right after the colon.
                string MessageBody = "کد فعال سازی سبد:" + Code;
                // SendGroupSMS takes an array of recipients, so the single number is wrapped in a
                // one-element array.
                string[] mobile = new string[1] { Mobile };

                // The sender name and signature are fixed strings in code. Any exception thrown by
                // the client, such as a network failure, goes to the catch below.
                send.SendGroupSMS("YOUR-SMS-API-SIGNATURE", "sabad", mobile, MessageBody, false, string.Empty, ref Count, ref failedMobileNumbers);

                // Success returns a raw single space that is not passed through JsonTools, while
                // the failure path below returns JsonTools.SerializeObject of the same space.
                return " ";
            }
            catch (Exception ex)
            {
                // Reached when building the message or sending it throws. No database call is
                // involved in this method.
                res.State = -1;
                res.ErrLog = ex.Message;
                res.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";
            }

            // The failure value is a serialized single space.
            return JsonTools.SerializeObject(" ");
        }
        /*****************************************************/

    }
}
