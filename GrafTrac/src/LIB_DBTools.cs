/*
 * Builds address records for text-file data sources, queries them through ODBC with the Microsoft
 * Text Driver, and estimates record counts for fixed-width files. A caller first fills a
 * DBToolsDataSourceAddressInfoType with one of the two Build methods, which split the file path
 * into a directory (the driver's DBQ) and a file name (the table). DBTools_GetDataSet then
 * rebuilds that table's section of SCHEMA.INI in the same directory from the schema file named in
 * the address, opens the connection and runs a SELECT. It can also thin the result toward a target
 * count by keeping every Nth row. The Build, GetDataSet and GetRecCount methods report failure
 * through a bool return and an error-text out parameter, where empty text means success.
 */
using System;
using System.Linq;
using System.Data;

using System.Data.Odbc;


using System.IO;
using System.Windows.Forms;
using System.Data.SqlClient;

using GrafTrac;
using static GrafTrac.API;


/// <summary>
/// Holds no fields; every method works only from its arguments and the files they name.
/// </summary>
internal static class LIB_DBTools
{
   /// <summary>
   /// Resets the address to neutral values: Unknown technology, empty strings and -1 for both
   /// platform numbers. Because the address comes back field by field through an out parameter,
   /// each field has to be set here. The Build methods call this first, so a build that throws
   /// still returns a fully assigned address whose technology is Unknown.
   /// </summary>
   public static void DBTools_InitDataSourceAddressInfo(out DBToolsDataSourceAddressInfoType DBTIDSAI_DataSourceAddressInfo)
   {
      DBTIDSAI_DataSourceAddressInfo.DataSourceTechnology       = DBToolsDataSourceTechnologyType.DataSrc_Unknown;
      DBTIDSAI_DataSourceAddressInfo.DataSourceEngineConnector  = "";
      DBTIDSAI_DataSourceAddressInfo.DataSourceLocation         = "";
      DBTIDSAI_DataSourceAddressInfo.DataSourceTable            = "";
      DBTIDSAI_DataSourceAddressInfo.DataSourceSchemaInfo       = "";
      DBTIDSAI_DataSourceAddressInfo.DataSourcePlatformInfo1    = -1;
      DBTIDSAI_DataSourceAddressInfo.DataSourcePlatformInfo2    = -1;
   }


   /// <summary>
   /// Describes a delimited text file as a data source. For D:\Runs\log.csv the location becomes
   /// D:\Runs, the table becomes log.csv and the connector becomes Driver={Microsoft Text Driver
   /// (*.txt; *.csv)};DBQ=D:\Runs. The schema info is stored as given and is later read as the path
   /// of the schema source file. Returns true on success, or false with the exception message if
   /// the path cannot be split.
   /// </summary>
   public static bool DBTools_BuildDataSourceAddress_DELIMTEXTFILE(string DBTBDSADTF_DelimTextFileFQP,
                                                                   string DBTBDSADTF_DelimTextFile_SchemaInfo,
                                                                   int DBTBDSADTF_DelimTextFile_RESERVED_1,
                                                                   int DBTBDSADTF_DelimTextFile_RESERVED_2,
                                                                   out DBToolsDataSourceAddressInfoType DBTBDSADTF_DelimTextFileDataSourceAddress,
                                                                   out string DBTBDSADTF_ErrorText)
   {
      // Any non-empty text means failure, because the return only checks for empty text.
      DBTBDSADTF_ErrorText = "<Undefined>";

      // Establish the data source address info space...
      DBTools_InitDataSourceAddressInfo(out DBTBDSADTF_DelimTextFileDataSourceAddress);

      try {
         // Hand over the data source information we need...
         DBTBDSADTF_DelimTextFileDataSourceAddress.DataSourceLocation = Path.GetDirectoryName(DBTBDSADTF_DelimTextFileFQP);
         DBTBDSADTF_DelimTextFileDataSourceAddress.DataSourceTable = Path.GetFileName(DBTBDSADTF_DelimTextFileFQP);
         DBTBDSADTF_DelimTextFileDataSourceAddress.DataSourceSchemaInfo = DBTBDSADTF_DelimTextFile_SchemaInfo;

         // No DSN or OLE/DB String available, so we'll just put together what we need...
         DBTBDSADTF_DelimTextFileDataSourceAddress.DataSourceEngineConnector = "Driver={Microsoft Text Driver (*.txt; *.csv)};DBQ=" + DBTBDSADTF_DelimTextFileDataSourceAddress.DataSourceLocation;

         // Set last, so the technology leaves DataSrc_Unknown only once the location, table and
         // connector are all in place.
         DBTBDSADTF_DelimTextFileDataSourceAddress.DataSourceTechnology = DBToolsDataSourceTechnologyType.DataSrc_DelimTextFile;
      } catch (Exception e) {
         DBTBDSADTF_ErrorText = e.Message;
         goto ErrorExit;
      }

      // All clear...
      DBTBDSADTF_ErrorText = "";

      // Both the success path and the catch reach this label; the result depends only on whether
      // the error text was cleared.
      ErrorExit:

      return (DBTBDSADTF_ErrorText == "");
   }


   /// <summary>
   /// Works like the delimited builder but marks the source as fixed-width and stores two byte
   /// counts. PlatformInfo1 holds the record size and PlatformInfo2 the bytes that belong to no
   /// record; DBTools_GetRecCount turns these into a record count.
   /// </summary>
   public static bool DBTools_BuildDataSourceAddress_FIXEDTEXTFILE(string DBTBDSAFTF_FixedTextFileFQP,
                                                                   string DBTBDSAFTF_FixedTextFileSchemaInfo,
                                                                   int DBTBDSAFTF_FixedTextFileRecordSizeByteCount,
                                                                   int DBTBDSAFTF_FixedTextFileNonRecordByteCount,
                                                                   out DBToolsDataSourceAddressInfoType DBTBDSAFTF_FixedTextFileDataSourceAddress,
                                                                   out string DBTBDSAFTF_ErrorText)
   {
      DBTBDSAFTF_ErrorText = "<Undefined>";

      // Establish the data source address info space...
      DBTools_InitDataSourceAddressInfo(out DBTBDSAFTF_FixedTextFileDataSourceAddress);

      try {
         // Hand over the data source information we need...
         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourceLocation = Path.GetDirectoryName(DBTBDSAFTF_FixedTextFileFQP);
         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourceTable = Path.GetFileName(DBTBDSAFTF_FixedTextFileFQP);
         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourceSchemaInfo = DBTBDSAFTF_FixedTextFileSchemaInfo;

         // No DSN or OLE/DB String available, so we'll just put together what we need...
         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourceEngineConnector = "Driver={Microsoft Text Driver (*.txt; *.csv)};DBQ=" + DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourceLocation;

         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourceTechnology = DBToolsDataSourceTechnologyType.DataSrc_FixedTextFile;

         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourcePlatformInfo1 = DBTBDSAFTF_FixedTextFileRecordSizeByteCount;
         DBTBDSAFTF_FixedTextFileDataSourceAddress.DataSourcePlatformInfo2 = DBTBDSAFTF_FixedTextFileNonRecordByteCount;
      } catch (Exception e) {
         DBTBDSAFTF_ErrorText = e.Message;
         goto ErrorExit;
      }
      
      // All clear...
      DBTBDSAFTF_ErrorText = "";

      ErrorExit:

      return (DBTBDSAFTF_ErrorText == "");
   }


   /// <summary>
   /// Gives the text driver the file's column layout by writing it into SCHEMA.INI in the data
   /// directory, under a section named after the data file, which is where the Microsoft Text
   /// Driver looks it up. The section is emptied first and then rebuilt from the schema source
   /// file, one key per non-empty line. Returns false with a message at the first failing step; a
   /// failure inside the loop leaves the section partly written.
   /// </summary>
   private static bool PrepForDataSourceConnection(DBToolsDataSourceAddressInfoType PFDSC_DataSourceAddressInfo,
                                                   out string PFDSC_ErrorText)
   {
      DBGT.ODSN("");
      DBGT.ODSNi("PrepForDataSourceConnection() BEGIN");
      // The indent raised here is lowered at ErrorExit, which every path reaches, so the pair
      // stays balanced.
      DBGT.ODIndentPlus(2);

      string d_DBTSrcTechnologyName = Enum.GetName(typeof(DBToolsDataSourceTechnologyType), PFDSC_DataSourceAddressInfo.DataSourceTechnology);
      PFDSC_ErrorText = "<Undefined>";


      switch (PFDSC_DataSourceAddressInfo.DataSourceTechnology) {
            
         case DBToolsDataSourceTechnologyType.DataSrc_DelimTextFile:
         case DBToolsDataSourceTechnologyType.DataSrc_FixedTextFile:
            string lDBTSchemaFieldInfo_ReadErrTxt;
            string lDBTData_Table;
            string lDBTData_Location;
            string lDBTSchemaFieldInfo_SrcDataFileFQP;
            string[] lDBTSchemaFieldInfo_TxtLines;
            string lDBTSchemaFieldInfo_DstCmdFileFQP;


            lDBTData_Table = PFDSC_DataSourceAddressInfo.DataSourceTable;
            lDBTData_Location = PFDSC_DataSourceAddressInfo.DataSourceLocation;
            lDBTSchemaFieldInfo_TxtLines = new string[0];
            // SCHEMA.INI has to sit beside the data file, since the connector's DBQ points at this
            // same directory.
            lDBTSchemaFieldInfo_DstCmdFileFQP = lDBTData_Location + "\\SCHEMA.INI";

            DBGT.ODSNi(".Data source technology type = " + d_DBTSrcTechnologyName);

            switch (PFDSC_DataSourceAddressInfo.DataSourceTechnology) {
                  case DBToolsDataSourceTechnologyType.DataSrc_DelimTextFile:
                     // This is the FQP name of the file containing the delimited text
                     // file schema information...
                     lDBTSchemaFieldInfo_SrcDataFileFQP = PFDSC_DataSourceAddressInfo.DataSourceSchemaInfo;
                     break;

                  case DBToolsDataSourceTechnologyType.DataSrc_FixedTextFile:
                     // This is the FQP name of the file containing the fixed text
                     // file schema information...
                     lDBTSchemaFieldInfo_SrcDataFileFQP = PFDSC_DataSourceAddressInfo.DataSourceSchemaInfo;
                     break;

               default:
                     PFDSC_ErrorText = "Unsupported data source technology [" + d_DBTSrcTechnologyName + "]";
                     goto ErrorExit;
               }

               DBGT.ODSNi(".DB schema def source file FQP = " + lDBTSchemaFieldInfo_SrcDataFileFQP);
               DBGT.ODSi(".Clear existing INI section...");

               // Passing null for both key and value clears the whole section named after the
               // table, so entries from an earlier layout of the same file cannot survive next to
               // the new ones.
               if (LIB_INIFileTools.WritePrivateProfileString(lDBTData_Table, null, null, /* Clear section... */
               lDBTSchemaFieldInfo_DstCmdFileFQP) == false) {
                  DBGT.ODSN("");
                  PFDSC_ErrorText = "Unable to update '" + lDBTSchemaFieldInfo_DstCmdFileFQP + "' for DB-services access";
                  goto ErrorExit;
               }

               DBGT.ODSN("OK");
               DBGT.ODSi(".Read DB field structure definition info...");

               if (LIB_FileTools.ReadTextFileLines(lDBTSchemaFieldInfo_SrcDataFileFQP,
                                               ref lDBTSchemaFieldInfo_TxtLines, out lDBTSchemaFieldInfo_ReadErrTxt) == false) {
                  DBGT.ODSN("");
                  PFDSC_ErrorText = lDBTSchemaFieldInfo_ReadErrTxt;
                  goto ErrorExit;
               }

               DBGT.ODSN("OK");

               int lDBTSchemaFieldInfo_LineCount = lDBTSchemaFieldInfo_TxtLines.Length;
               DBGT.ODSNi(".Add DB field structure definition info to local SCHEMA.INI...");

               for (int lDBTSchemaFieldInfo_LineCtr = 0; lDBTSchemaFieldInfo_LineCtr < lDBTSchemaFieldInfo_LineCount; lDBTSchemaFieldInfo_LineCtr++) {
                  string lDBTSchemaFieldInfo_Line = lDBTSchemaFieldInfo_TxtLines[lDBTSchemaFieldInfo_LineCtr];
                  string[] lDBTSchemaFieldInfo_LineInfo;

                  // Empty lines are skipped; a line holding only spaces is not empty and goes on
                  // to the segment check.
                  if (lDBTSchemaFieldInfo_Line != "") {
                     DBGT.ODSi("  - " + lDBTSchemaFieldInfo_Line + "...");

                     // Each line splits on '=' into key and value, so Col1=Name Text Width 20
                     // gives key Col1 and value Name Text Width 20. Any line that ParseString
                     // splits into other than two parts stops the whole update.
                     if (LIB_GenTools.ParseString(lDBTSchemaFieldInfo_Line, "=", out lDBTSchemaFieldInfo_LineInfo) != 2) {
                        // Our line should have exactly two segments: "<name>=<composite data>"...
                        DBGT.ODSN("");
                        PFDSC_ErrorText = "Invalid field info structure [" + lDBTSchemaFieldInfo_Line + "]";
                        goto ErrorExit;
                     }

                     // Writes the pair as a key in the table's section; a later line with the same
                     // key overwrites the earlier value.
                     if (LIB_INIFileTools.WritePrivateProfileString(lDBTData_Table, lDBTSchemaFieldInfo_LineInfo[0], lDBTSchemaFieldInfo_LineInfo[1], 
                                                   lDBTSchemaFieldInfo_DstCmdFileFQP) == false) {
                        // Unable to write INI section/field... 
                        DBGT.ODSN("");
                        PFDSC_ErrorText = "Unable to update '" + lDBTSchemaFieldInfo_DstCmdFileFQP + "' for DB-services access [" + lDBTSchemaFieldInfo_Line + "]";
                        goto ErrorExit;
                     }

                     DBGT.ODSN("OK");
                  }
               }

               break;

            // Only the two text-file kinds are prepared; any other technology ends here with an
            // error.
            default:
               PFDSC_ErrorText = "Unsupported data source technology [" + d_DBTSrcTechnologyName + "]";
               goto ErrorExit;
         }

         // All clear...
         PFDSC_ErrorText = "";

         // Every exit, including each error goto, passes here, so the indent is restored before
         // returning.
         ErrorExit:
         DBGT.ODIndentMinus(2);
         DBGT.ODSNiOpt("PrepForDataSourceConnection() END", PFDSC_ErrorText == "", "", "..." + PFDSC_ErrorText);
         DBGT.ODSN("");

         return (PFDSC_ErrorText == "");

   }


   /// <summary>
   /// Runs a SELECT against a built text-file address and returns the rows in a new DataSet. The
   /// caller must pass a null data set: a non-null one is left untouched, and the call returns true
   /// at once with both counts at zero. The fetch can be framed by start row and row count and then
   /// thinned toward DBTGDS_SQLQueryDataSetTargetRecCnt rows. The two out counts report the row
   /// count before thinning and the step used. On failure the data set comes back null.
   /// </summary>
   public static bool DBTools_GetDataSet(DBToolsDataSourceAddressInfoType DBTGDS_DataSourceAddressInfo,
                                          string DBTGDS_SQLQueryFieldList,
                                          string DBTGDS_SQLQueryFilterClause,
                                          string DBTGDS_SQLQueryOrderClause,
                                          uint DBTGDS_SQLQueryDataSetTargetRecCnt,
                                          out uint DBTGDS_SQLQueryDataSetTargetPreSkipRecCnt,
                                          out uint DBTGDS_SQLQueryDataSetFinalSkipFactorApplied,
                                          ref DataSet DBTGDS_SQLQueryDataSet,
                                          out string DBTGDS_ErrorText,
                                          bool DBTGDS_ApplyStartCountFraming = false,
                                          uint DBTGDS_FramingStart = 0U,
                                          uint DBTGDS_FramingCount = 0U)
   {
      DBGT.ODSN("");
      DBGT.ODSNi("DBTools_GetDataSet() BEGIN");
      DBGT.ODIndentPlus(2);
      DBTGDS_ErrorText = "<Undefined>";
      DBTGDS_SQLQueryDataSetTargetPreSkipRecCnt = 0U;
      // Both counts start at zero, so they hold a value on the early exit and on every error.
      DBTGDS_SQLQueryDataSetFinalSkipFactorApplied = 0U;


            DBGT.ODSN("");
            DBGT.ODSNi(".DataSourceLocation..." + DBTGDS_DataSourceAddressInfo.DataSourceLocation);
            DBGT.ODSNi(".DataSourceTable......" + DBTGDS_DataSourceAddressInfo.DataSourceTable);
            DBGT.ODSNi(".SQLFieldList........." + DBTGDS_SQLQueryFieldList);
            DBGT.ODSNi(".SQLFilterClause......" + DBTGDS_SQLQueryFilterClause);
            DBGT.ODSNi(".SQLOrderClause......." + DBTGDS_SQLQueryOrderClause);



      // An existing data set is taken as already loaded: no query runs, and the result is success.
      if (DBTGDS_SQLQueryDataSet != null) {
         DBTGDS_ErrorText = "";
         goto ErrorExit;
      }

      // Records the current step, so an exception message names the stage that failed, e.g.
      // "DBTools_GetDataSet() -> Create DB connection: ...".
      string d_ActionDesc = "";
      OdbcConnection lDBTDataConnection = null;

      try {
         d_ActionDesc = "Prep data source for connection";
         DBGT.ODTimeStart();
         string lPrepDSCErr;
         // SCHEMA.INI must be rewritten before the query runs, so the driver reads the current
         // column layout.
         if (PrepForDataSourceConnection(DBTGDS_DataSourceAddressInfo, out lPrepDSCErr) == false) {
            DBTGDS_ErrorText = d_ActionDesc + ": " + lPrepDSCErr;
            goto ErrorExit;
         }
         DBGT.ODTimeShowDeltaNi("." + d_ActionDesc + "...");

         d_ActionDesc= "Create DB connection";
         DBGT.ODTimeStart();
         lDBTDataConnection = new OdbcConnection(DBTGDS_DataSourceAddressInfo.DataSourceEngineConnector);
         // Opening before any fill means connection errors are reported under the "Create DB
         // connection" step.
         lDBTDataConnection.Open();
         DBGT.ODTimeShowDeltaNi("." + d_ActionDesc + "...");

         d_ActionDesc = "Populate DB data set";
         DBGT.ODTimeStart();
         DBTGDS_SQLQueryDataSet = new DataSet();

         // Build our SQL data part...
         string lDBTSQLBase = "SELECT " + ((DBTGDS_SQLQueryFieldList == "") ? "*" :DBTGDS_SQLQueryFieldList) +
                              " FROM [" + DBTGDS_DataSourceAddressInfo.DataSourceTable + "]";

         // Filter and order text are appended as given, so callers must include the WHERE and
         // ORDER BY keywords. With fields "A, B", table run.csv, filter "WHERE A > 5" and order
         // "ORDER BY A", the query is SELECT A, B FROM [run.csv] WHERE A > 5 ORDER BY A. An empty
         // field list selects *.
         if (DBTGDS_SQLQueryFilterClause != "")
            lDBTSQLBase += (" " + DBTGDS_SQLQueryFilterClause);

         if (DBTGDS_SQLQueryOrderClause != "")
            lDBTSQLBase += (" " + DBTGDS_SQLQueryOrderClause);

         DBGT.ODSNi(".Full SQL Query......." + lDBTSQLBase);

         OdbcDataAdapter lDBTSQLDBAdapter = new OdbcDataAdapter(lDBTSQLBase, lDBTDataConnection);
         // A framed fetch skips FramingStart rows and loads at most FramingCount into a table
         // named after the data file. The full fetch uses the adapter's default table name. Either
         // way the rows land in Tables[0], which the code below reads.
         if (DBTGDS_ApplyStartCountFraming)
            // Perform a 'framed' fetch from the SQL queued records...
            lDBTSQLDBAdapter.Fill(DBTGDS_SQLQueryDataSet, (Int32)DBTGDS_FramingStart, (Int32)DBTGDS_FramingCount, DBTGDS_DataSourceAddressInfo.DataSourceTable);
         else
            // Perform a 'full' fetch from the SQL queued records...
            lDBTSQLDBAdapter.Fill(DBTGDS_SQLQueryDataSet);

         DBGT.ODTimeShowDeltaNi("." + d_ActionDesc + "...");

         // Determine the pre-truncation record count (probably 'viewing' situations)...
         DBTGDS_SQLQueryDataSetTargetPreSkipRecCnt = (uint)DBTGDS_SQLQueryDataSet.Tables[0].Rows.Count;
         DBGT.ODSNi(".Determine 'pre-processing' record count..." + DBTGDS_SQLQueryDataSetTargetPreSkipRecCnt.ToString());

         d_ActionDesc = "Populate Nth record summary data set";
         // A target of zero turns thinning off and reports a step of 1.
         if (DBTGDS_SQLQueryDataSetTargetRecCnt > 0U) {
            // The step is the pre-thinning count divided by the target in whole-number division,
            // and at least 1. With 1000 rows and a target of 300 the step is 3, which keeps rows
            // 0, 3, ..., 999, i.e. 334 rows. With 1999 rows and a target of 1000 the step is 1 and
            // every row stays; a target above the row count also gives 1.
            int lDBTSQLBaseSkipFactor = Math.Max((int)Math.Round((double)(DBTGDS_SQLQueryDataSetTargetPreSkipRecCnt / DBTGDS_SQLQueryDataSetTargetRecCnt)), 1);

            d_ActionDesc += "...Target=" + DBTGDS_SQLQueryDataSetTargetRecCnt.ToString() + " records...Skip Factor=" + lDBTSQLBaseSkipFactor.ToString();

            DBGT.ODTimeStart();

            int lDBTSQLBaseCtr = 0,
                lDBTSQLBaseCnt = (Int32)DBTGDS_SQLQueryDataSetTargetPreSkipRecCnt;

            // Clone copies the tables and columns but no rows, so ImportRow adds the chosen rows
            // into the same layout.
            DataSet lNthSkippedRecordsDataSet = DBTGDS_SQLQueryDataSet.Clone();

            // When any rows exist, row 0 is kept, and the result holds the count divided by the
            // step, rounded up.
            while (lDBTSQLBaseCtr < lDBTSQLBaseCnt) {
               lNthSkippedRecordsDataSet.Tables[0].ImportRow(DBTGDS_SQLQueryDataSet.Tables[0].Rows[lDBTSQLBaseCtr]);

               lDBTSQLBaseCtr += lDBTSQLBaseSkipFactor;
            }

            DBTGDS_SQLQueryDataSetFinalSkipFactorApplied = (uint)lDBTSQLBaseSkipFactor;

            // Transfer our 'valid' records to the master dataset...
            DBTGDS_SQLQueryDataSet = lNthSkippedRecordsDataSet;

            DBGT.ODTimeShowDeltaNi("." + d_ActionDesc + "...RecCnt=" + lNthSkippedRecordsDataSet.Tables[0].Rows.Count.ToString() + "...");
         } else {
            DBTGDS_SQLQueryDataSetFinalSkipFactorApplied = 1U;
            DBGT.ODSNi("." + d_ActionDesc + "...NO TARGET RECORD COUNT");
         }

         d_ActionDesc = "Determine final 'post-processing' record count";
         DBGT.ODSNi("." + d_ActionDesc + "..." + DBTGDS_SQLQueryDataSet.Tables[0].Rows.Count);

         d_ActionDesc = "Close DB connection";
         DBGT.ODTimeStart();
         // When an exception is thrown, this line is skipped and the catch below closes the
         // connection.
         lDBTDataConnection.Close();
         DBGT.ODTimeShowDeltaNi("." + d_ActionDesc + "....");
         
      } catch (Exception e) {
         // Combines the method name, the step recorded in d_ActionDesc and the exception text. A
         // failure in the prep step skips this and reports its own message prefixed with the step
         // name.
         DBTGDS_ErrorText = "DBTools_GetDataSet() -> " + d_ActionDesc + ": " + e.Message;
         if (lDBTDataConnection != null)
            lDBTDataConnection.Close();
         goto ErrorExit;
      }

      // All clear...
      DBTGDS_ErrorText = "";

      ErrorExit:
      DBGT.ODSN("");
      bool retVal;
      // On failure, any data set made in this call is disposed and set to null, so the caller
      // never receives a half-filled one. Errors thrown by Dispose are ignored.
      if (DBTGDS_ErrorText != "") {
         if (DBTGDS_SQLQueryDataSet != null) {
            try {
               DBTGDS_SQLQueryDataSet.Dispose();
               DBTGDS_SQLQueryDataSet = null;
            } catch {
            }
         }
         retVal = false;
      } else
         retVal = true;

      DBGT.ODIndentMinus(2);
      DBGT.ODSNiOpt("DBTools_GetDataSet() END", retVal, "", "..." + DBTGDS_ErrorText);
      DBGT.ODSN("");

      return retVal;
   }


   /// <summary>
   /// Estimates the record count of a fixed-width text file from its size alone, without opening
   /// the driver. The count is (file size - PlatformInfo2) / PlatformInfo1 in whole-number
   /// division. A 10,250-byte file with 250 non-record bytes and 100-byte records gives 100, and
   /// 10,299 bytes still gives 100. Any other technology, including delimited files, returns false
   /// with an unsupported message. PlatformInfo1 must be non-zero, because this division sits
   /// outside any try and would throw.
   /// </summary>
   public static bool DBTools_GetRecCount(DBToolsDataSourceAddressInfoType DBTGRC_DataSourceAddressInfo,
                                          out uint DBTGRC_DataSourceRecCount,
                                          out string DBTGRC_ErrorText)
   {
      DBTGRC_ErrorText = "<Undefined>";
      DBTGRC_DataSourceRecCount = 0U;

      switch (DBTGRC_DataSourceAddressInfo.DataSourceTechnology) {

         case DBToolsDataSourceTechnologyType.DataSrc_FixedTextFile:
            // Rebuilds the file path from the directory and file name stored by the Build method.
            string lDBTSrcData_FileFQP = DBTGRC_DataSourceAddressInfo.DataSourceLocation + "\\" + DBTGRC_DataSourceAddressInfo.DataSourceTable;
            long lDBTSrcData_FileSize;
            string lDBTSrcData_FileErrTxt;
            if (LIB_FileTools.GetFileSize(lDBTSrcData_FileFQP, out lDBTSrcData_FileSize, out lDBTSrcData_FileErrTxt) == false) {
               DBTGRC_ErrorText = lDBTSrcData_FileErrTxt;
               goto ErrorExit;
            }
            DBTGRC_DataSourceRecCount = (uint)Math.Round((double)((lDBTSrcData_FileSize - DBTGRC_DataSourceAddressInfo.DataSourcePlatformInfo2) / DBTGRC_DataSourceAddressInfo.DataSourcePlatformInfo1));
            break;

         default:
            DBTGRC_ErrorText = "Unsupported data source technology [" + Enum.GetName(typeof(DBToolsDataSourceTechnologyType), DBTGRC_DataSourceAddressInfo.DataSourceTechnology) + "]";
            goto ErrorExit;
      }

      // All clear...
      DBTGRC_ErrorText = "";

      ErrorExit:
      return (DBTGRC_ErrorText == "");
   }


   /// <summary>
   /// Wraps a field name in square brackets, as the FROM clause does for the table name, so names
   /// with spaces or reserved words can go in field lists and clauses; e.g. Run Time becomes [Run
   /// Time].
   /// </summary>
   public static string DBTools_FrameFieldName(string DBTFFN_FieldNameToFrame)
   {
      return "[" + DBTFFN_FieldNameToFrame + "]";
   }
}
