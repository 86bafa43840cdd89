using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using BuyAppWebService;
/// <summary>
/// Wraps one SqlConnection per instance. Every call opens it if needed and closes it before
/// returning, except a data reader, which holds it until the reader is closed. Failures inside the
/// calls come back as return values, not exceptions.
/// </summary>
public class RunCommandFromDB
{
    #region Properties
    private bool _ShowError = false;
    /// <summary>
    /// A flag which indicate if we should display error to user or send it to the calling assembly
    /// </summary>
    public bool ShowError
    {
        get { return _ShowError; }
        set { _ShowError = value; }
    }

    private bool _ErrorDisplayed = false;
    /// <summary>
    /// A flag which indicates if an SQL error has been displayed before or not
    /// </summary>
    public bool ErrorDisplayed
    {
        get { return _ErrorDisplayed; }
        set { _ErrorDisplayed = value; }
    }
    #endregion

    /// <summary>
    /// ExcutionType of RunStoredProcedure
    /// </summary>
    public enum ReturnType
    {
        /// <summary>
        /// Same value as ExcutionType 4 in the methods below; the other types are passed as plain
        /// ints.
        /// </summary>
        DataTable = 4
    }

    private readonly SqlConnection con;

    /// <summary>
    /// Constructor for Class. Sets SQL connection string
    /// </summary>
    public RunCommandFromDB(int DataBaseInUse)
    {
        string IPAddress = System.Configuration.ConfigurationManager.AppSettings["DataBaseServer"];
        // The catalog is always SabadDB. Server, user and password come from the appSettings keys
        // DataBaseServer, DataBaseUser and DataBasePassword.
        string strCon  = "Data Source=" + IPAddress + ";Initial Catalog=SabadDB;User Id=" + System.Configuration.ConfigurationManager.AppSettings["DataBaseUser"] + ";Password=" + System.Configuration.ConfigurationManager.AppSettings["DataBasePassword"] + ";" ;
        con = new System.Data.SqlClient.SqlConnection(strCon);
    }

    /// <summary>
    /// Executes the given SQL command to Database
    /// </summary>
    /// <param name="strCmd">A normal SQL Command string to be executed</param>
    /// <param name="ExcutionType">
    /// 1:NonQuery - Executes the SQL command. Returns # of rows affecrted.
    /// 2:StringScalar - Executes the SQL command. Only returns the very first result. (inserted Id)
    /// 3:DataReader - Executes the SQL command. Returns a data reader; closing it closes the connection.
    /// 4:ListOfDataTable - Executes the SQL command return result into a data table
    /// </param>
    /// <returns>Returns an object containing results from SQL command</returns>
    /// 
    public Object RunCommand(string strCmd, int ExcutionType)
    {
        Object ret;
        try
        {
            ret = null;
            SqlCommand cmd = new SqlCommand(strCmd, con);

            // Opened on demand, so one instance can serve many calls. A failed open returns
            // "RCERROR:ConnectionError" for every ExcutionType, even 1 or 4, so the result's type
            // alone does not show success.
            if (con.State != ConnectionState.Open)
            {
                try
                {
                    con.Open();
                }
                catch (Exception)
                {
                    if (con.State != ConnectionState.Open)
                    {
                        return "RCERROR:ConnectionError";
                    }
                }
            }

            switch (ExcutionType)
            {
                case 1: //NonQueryErrorRaise
                    ret = cmd.ExecuteNonQuery();
                    break;

                case 2: //StringScalar
                    ret = cmd.ExecuteScalar();
                    // No row gives null, which is mapped to "" so callers get a string. A NULL in
                    // the first cell still comes back as DBNull.Value.
                    if (ret == null)
                        ret = "";
                    break;

                case 3: //DataReader
                    {
                        // CloseConnection ties the connection to the reader: the caller must close
                        // the reader. The method returns before the con.Close below.
                        ret = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        return ret;
                    }
                case 4: //ListOfDataTable
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        DataTable dtDt = new DataTable();
                        da.Fill(dtDt);
                        ret = dtDt;
                        break;
                    }
            } //switch (ExcutionType)
            con.Close();
            // An ExcutionType outside 1–4 runs nothing and returns null.
            return ret;
        } //try
        catch (Exception ex)
        {
            // Failure values by type: 4 gives an empty DataTable, which looks the same as no rows;
            // 1 gives -1; any other type gives a string starting with "RCERROR:".
            if (ExcutionType == 4)
                return new DataTable();

            if (ExcutionType == 1)
                return -1;

            return "RCERROR:" + ex.Message;
        } //catch (Exception ex)
    } //public Object RunCommand(string strCmd, int ExcutionType)


    /// <summary>
    /// Same as the string overload, but it runs a command the caller has built, so parameters can
    /// be bound. The command is moved onto this instance's connection.
    /// </summary>
    public Object RunCommand(SqlCommand cmd, int ExcutionType)
    {
        Object ret;
        try
        {
            ret = null;
            cmd.Connection = con;

            if (con.State != ConnectionState.Open)
            {
                try
                {
                    con.Open();
                }
                catch (Exception)
                {
                    if (con.State != ConnectionState.Open)
                    {
                        return "RCERROR:ConnectionError";
                    }
                }
            }

            switch (ExcutionType)
            {
                case 1: //NonQueryErrorRaise
                    ret = cmd.ExecuteNonQuery();
                    break;

                case 2: //StringScalar
                    ret = cmd.ExecuteScalar();
                    if (ret == null)
                        ret = "";
                    break;

                case 3: //DataReader
                    {
                        ret = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        return ret;
                    }
                case 4: //ListOfDataTable
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        DataTable dtDt = new DataTable();
                        da.Fill(dtDt);
                        ret = dtDt;
                        break;
                    }
            } //switch (ExcutionType)

            con.Close();
            return ret;
        } //try
        catch (Exception ex)
        {
            if (ExcutionType == 4)
                return new DataTable();

            if (ExcutionType == 1)
                return -1;

            return "RCERROR:" + ex.Message;
        } //catch (Exception ex)
    } //public Object RunCommand(SqlCommand cmd, int ExcutionType)

    /// <summary>
    /// Runs a stored procedure with ParamNames[i] bound to ParamValues[i]. Type 3 here returns the
    /// first DataRow, or null when there are no rows, not a reader. result is written only on
    /// failure; a success leaves whatever it held.
    /// </summary>
    public Object RunStoredProcedure(string SPName, string[] ParamNames, Object[] ParamValues, int ExcutionType, bool ShowErrMsg, bool ShowSuccMsg, ref Cls_Result result)
    {
        ShowError = ShowErrMsg;
        SqlCommand cmd = new SqlCommand(SPName, con);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;

        try
        {
            // A binding failure (null arrays, or fewer values than names) is recorded in result,
            // but the procedure still runs with the parameters bound so far.
            for (int i = 0; i < ParamNames.Length; i++)
            {
                cmd.Parameters.AddWithValue(ParamNames[i], ParamValues[i]);
            }
        }
        catch (Exception ex)
        {
            result.State = -1;
            result.ErrLog = ex.Message;
            result.ErrMsg = "خطا در اتصال به بانک اطلاعاتی";
        }
        Object ret = null;

        try
        {
            cmd.Connection = con;

            if (con.State != System.Data.ConnectionState.Open)
            {
                try
                {
                    con.Open();
                }
                catch (Exception ex)
                {
                    result.State = -1;
                    result.ErrLog = ex.Message;
                    result.ErrMsg = "خطا در اتصال به بانک اطلاعاتی";
                    if (ExcutionType == 4)
                        return new DataTable();

                    // Non-query failures give -100 here, not the -1 of RunCommand. A failed open
                    // returns the same values as a failed execution.
                    if (ExcutionType == 1)
                        return -100;

                    return "RCERROR:" + ex.Message;
                }
            }

            switch (ExcutionType)
            {
                case 1: //NonQueryErrorRaise
                    ret = cmd.ExecuteNonQuery();
                    break;

                case 2: //StringScalar
                    ret = cmd.ExecuteScalar();
                    if (ret == null)
                        ret = "";
                    break;

                case 3: //OneRowDataTable
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        DataTable dtDt = new DataTable();
                        da.Fill(dtDt);
                        ret = dtDt.Rows.Count > 0 ? dtDt.Rows[0] : null;
                        break;
                    }
                case 4: //ListOfDataTable
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        DataTable dtDt = new DataTable();
                        da.Fill(dtDt);
                        ret = dtDt;
                        break;
                    }
            } //switch (ExcutionType)

            con.Close();
            return ret;
        } //try
        catch (Exception ex)
        {
            result.State = -1;
            result.ErrLog = ex.Message;
            result.ErrMsg = "خطا در پردازش اطلاعات توسط مرکز";

            if (ExcutionType == 4)
                return new DataTable();

            if (ExcutionType == 1)
                return -100;

            return "RCERROR:" + ex.Message;
        } //catch (Exception ex)
    } //public Object RunStoredProcedure
}
