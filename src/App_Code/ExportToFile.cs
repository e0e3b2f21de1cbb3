/*
 * Turns a DataTable into a downloadable file and writes it straight into an ASP.NET response as
 * CSV, HTML-based Word, EPPlus Excel or iTextSharp PDF. The constructor keeps the table for the
 * export methods and Dispose disposes it, so the instance owns the table from then on. Each
 * SetResponseTo method sets headers, writes the whole file and ends the response, so one call
 * serves one download per request. ConvertToDataTable can build such a table from a list of
 * objects first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;

namespace SYRALIX.App_Code
{
    public class ExportToFile : IDisposable
    {
        DataTable dt;
        public ExportToFile(DataTable dt)
        {
            this.dt = dt;
        }

        /// <summary>
        /// Disposes the caller's table itself, since only the reference was stored; clearing the
        /// field makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (dt != null)
            {
                dt.Dispose();
                dt = null;
            }
        }
        /// <summary>
        /// Builds one column per property of T found by TypeDescriptor and one row per list item;
        /// an empty list yields the columns with no rows.
        /// </summary>
        public static DataTable ConvertToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable dataTable = new DataTable();
            foreach (PropertyDescriptor prop in properties)
            {
                // DataColumn cannot hold Nullable types, so an int? property becomes an Int32
                // column, and null values are stored as DBNull below.
                dataTable.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            DataRow row;
            foreach (T item in data)
            {
                row = dataTable.NewRow();
                foreach (PropertyDescriptor prop in properties)
                {
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                }
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
        //写入CVS文件到Response
        public void SetResponseToCSV(HttpResponse Response, char separator)
        {
            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=GridViewExport.csv");
            Response.Charset = "";
            Response.ContentType = "application/text";
            StringBuilder sb = new StringBuilder();
            // Every field, the last one included, is followed by the separator, and each line ends
            // with CRLF.
            for (int k = 0; k < dt.Columns.Count; k++)
            {
                sb.Append(dt.Columns[k].ColumnName);
                // add separator
                sb.Append(separator);
            }
            sb.Append("\r\n");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int k = 0; k < dt.Columns.Count; k++)
                {
                    // A DBNull value turns into an empty string here, so it is written as an empty
                    // field.
                    string value = dt.Rows[i][k].ToString();
                    // Fields holding the separator, a quote or a line break are quoted with inner
                    // quotes doubled: with ',' the value a,"b" is written as "a,""b""".
                    if (value.Contains(separator) || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
                        value = "\"" + value.Replace("\"", "\"\"") + "\"";
                    sb.Append(value);
                    // add separator
                    sb.Append(separator);
                }
                sb.Append("\r\n");
            }
            Response.Output.Write(sb.ToString());
            Response.Flush();
            // Response.End stops the request here, so code after a call to this method does not
            // run.
            Response.End();
        }

        //写入Word文件到Response
        public void SetResponseToWord(HttpResponse Response)
        {
            //实现导出到Word 
            GridView gridview = new GridView();
            // An unpaged GridView renders all rows as one HTML table; that markup is sent under a
            // .doc name and Word content type, so Word opens the HTML as a document.
            gridview.AllowPaging = false;
            gridview.DataSource = dt;
            gridview.DataBind();
            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition",
            "attachment;filename=DataTable.doc");
            Response.Charset = "";
            Response.ContentType = "application/vnd.ms-word ";
            StringWriter stringWrite = new StringWriter();
            HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
            gridview.RenderControl(htmlWrite);
            Response.Output.Write(stringWrite);
            Response.Flush();
            Response.End();
        }

        //写入 Excel文件到Response
        public void SetResponseToExcel(HttpResponse Response)
        {
            // EPPlus builds the whole workbook in memory, and GetAsByteArray below turns it into
            // the bytes sent as the response body.
            using (ExcelPackage pck = new ExcelPackage())
            {
                Response.Clear();
                Response.Buffer = true;
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("content-disposition", "attachment;  filename=\"ALLANEX SCADA Export.xlsx\"");

                ExcelWorksheet ws = pck.Workbook.Worksheets.Add("Export");
                // True writes the column names into row 1, so data starts at row 2 and the styled
                // range below is row 1 from column 1 to the column count.
                ws.Cells["A1"].LoadFromDataTable(dt, true);

                using (ExcelRange rng = ws.Cells[1, 1, 1, dt.Columns.Count])
                {
                    rng.Style.Font.Bold = true;
                    rng.Style.Fill.PatternType = ExcelFillStyle.Solid;                      //Set Pattern for the background to Solid
                    rng.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(79, 129, 189));  //Set color to dark blue
                    rng.Style.Font.Color.SetColor(System.Drawing.Color.White);
                }

                Response.BinaryWrite(pck.GetAsByteArray());
                Response.Flush();
                Response.End();
            }
        }

        //写入Pdf文件到Response
        public void SetResponseToPDF(HttpResponse Response, iTextSharp.text.Rectangle rect)
        {
            // The same unpaged GridView HTML as the Word export is parsed into PDF elements by
            // HtmlWorker.
            GridView gridview = new GridView();
            gridview.AllowPaging = false;
            gridview.DataSource = dt;
            gridview.DataBind();
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-disposition", "attachment;filename=DataTable.pdf");
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            var sw = new StringWriter();
            var hw = new HtmlTextWriter(sw);
            gridview.RenderControl(hw);
            var sr = new StringReader(sw.ToString());

            // Page size comes from the caller; margins are 10 points left, right and top, and 0 at
            // the bottom.
            var pdfDoc = new Document(rect, 10f, 10f, 10f, 0f);
            var htmlparser = new HtmlWorker(pdfDoc);
            // The writer is bound to the response stream before Open, so PDF bytes go out as the
            // document is built and Close finishes the file.
            PdfWriter.GetInstance(pdfDoc, Response.OutputStream);
            pdfDoc.Open();
            htmlparser.Parse(sr);
            pdfDoc.Close();

            Response.Write(pdfDoc);
            Response.End();
        }
    }
}
