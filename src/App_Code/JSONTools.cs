using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Data;

/// <summary>
/// Tools for representing objects in JSON format
/// </summary>
public class JsonTools
{
    /// <summary>
    /// c# DataTable to json text
    /// </summary>
    /// <param name="table">Datatable to be seraialized</param>
    /// <returns>Seralized string in json formate</returns>
    public static string SerializeDataTable(DataTable table)
    {
        // Each row becomes one JSON object keyed by column name, so an empty table serializes to
        // [].
        var rows = new List<Dictionary<string, object>>();

        foreach (DataRow row in table.Rows)
        {
            var dict = new Dictionary<string, object>();
            foreach (DataColumn col in table.Columns)
            {
                // DateTime values are turned into text in the current culture's format, so clients
                // get that text rather than the serializer's own date encoding.
                if (col.DataType.Name.Equals("DateTime")) //ColumnType Type
                {
                    dict[col.ColumnName] = row[col].ToString();
                }
                else
                {
                    dict[col.ColumnName] = row[col];
                }
            }
            rows.Add(dict);
        }
        var serializer = new JavaScriptSerializer();
        return serializer.Serialize(rows);        
    } // public static string SerializeDataTable(DataTable table)


    /// <summary>
    /// Create a simple key and values list and serialze it to json
    /// </summary>
    /// <param name="Keys">Kyes array</param>
    /// <param name="Values">Values array</param>
    /// <returns>Json string for keys and values</returns>
    public static string SerializeKeyAndValues(string[] Keys, object[] Values)
    {
        var rows = new List<Dictionary<string, object>>();
        var dict = new Dictionary<string, object>();

        // Keys and Values pair by index. A shorter Values throws, extra values are ignored, and a
        // repeated key keeps its last value.
        for (int i = 0; i < Keys.Length; i++)
        {
            dict[Keys[i]] = Values[i];
        }
        // The result is always a one-element array, which is [{}] when Keys is empty.
        rows.Add(dict);

        var serializer = new JavaScriptSerializer();
        return serializer.Serialize(rows);
    } // public static string SerializeKeyAndValues(string[] Keys, object[] Values)

    /// <summary>
    /// Serializes an object
    /// </summary>
    /// <param name="obj">Object to be serialized</param>
    /// <returns>Seralized string in json formate</returns>
    public static string SerializeObject(object obj)
    {
        var serializer = new JavaScriptSerializer();
        return serializer.Serialize(obj);        
    } // public static string SerializeObject(object obj)


} // public class JsonTools
