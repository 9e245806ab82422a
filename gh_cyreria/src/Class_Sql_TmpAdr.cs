/*
 * Builds SQL text for the TmpAdr table, with lookups and updates keyed by the text column AdrNrGes
 * rather than by ID. getSqlQryKdNr returns the ID for one AdrNrGes, the insert writes four columns
 * and leaves ID unset, and the update rewrites the three name columns of every row with that
 * AdrNrGes. None of these methods use lID in the struct.
 */
namespace gh_cyreria
{
	using System;
	
	internal class Class_Sql_TmpAdr
	{
		// Tabelle
		public const string kTMPADR = "TmpAdr";
		public const string kID = "ID";
		public const string kADRNRGES = "AdrNrGes";
		public const string kADR_NAME = "Name";
		public const string kADR_VORNAME = "Vorname";
		public const string kADR_STRASSE = "Strasse";		
		
		// Öffentliche Datenstruktur
		public struct s_satz
		{
			public long lID;
			public string strAdrNrGes;
			public string strName;
			public string strVorname;
			public string strStrasse;
		};
		
		
		// Konstruktoren
		private Class_Sql_TmpAdr()
		{
		} // Konstruktor
		
		
		// Text für SQL: ' verdoppeln
		private static string sqlText(string strText)
		{
			return strText == null ? strText : strText.Replace("'", "''");
		}
		
		
		// Sql anlegen
		// -----------
		public static string getSqlQry()
		{
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("select ");
			sbQry.Append(kID);
			sbQry.Append(", ").Append(kADRNRGES);
			sbQry.Append(", ").Append(kADR_NAME);
			sbQry.Append(", ").Append(kADR_VORNAME);
			sbQry.Append(", ").Append(kADR_STRASSE);
			sbQry.Append(" from ").Append(kTMPADR);
			return sbQry.ToString();
		}
		
		
		// getSqlQryKdNr
		// ------------
		public static string getSqlQryKdNr(string strAdrNrGes)
		{
			// The lookup value is quoted and passed through sqlText, so A'1 becomes 'A''1', and
			// the caller gets one ID per matching row, or none.
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("select ");
			sbQry.Append(kID);
			sbQry.Append(" from ").Append(kTMPADR);
			// Wegen char muss ' sein
			sbQry.Append(" WHERE ").Append(kADRNRGES).Append(" = '").Append(sqlText(strAdrNrGes)).Append("'");
			return sbQry.ToString();
		} // getSqlQryKdNr
		
		
		// Einfügen
		// --------
		public static string getSqlInsert(ref s_satz satz)
		{
			// The three name fields must be non-null; apostrophes become spaces here, the caller's
			// struct keeps that change through ref, and so these fields are appended below without
			// sqlText.
			satz.strName = satz.strName.Replace("'", " ");
			satz.strVorname = satz.strVorname.Replace("'", " ");
			satz.strStrasse = satz.strStrasse.Replace("'", " ");		
		
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("INSERT INTO ");
			// Tabelle
			sbQry.Append(kTMPADR);		
			// ID is absent from the column list, so this statement does not set it.
			sbQry.Append(" (").Append(kADRNRGES);
			sbQry.Append(", ").Append(kADR_NAME);
			sbQry.Append(", ").Append(kADR_VORNAME);
			sbQry.Append(", ").Append(kADR_STRASSE);
			sbQry.Append(")");
			// Text mit ', da char
			sbQry.Append(" VALUES ('").Append(sqlText(satz.strAdrNrGes)).Append("'");
			sbQry.Append(", '").Append(satz.strName).Append("'");
			sbQry.Append(", '").Append(satz.strVorname).Append("'");
			sbQry.Append(", '").Append(satz.strStrasse);
			sbQry.Append("')");
			return sbQry.ToString();
		}
		
		
		// Datenbank Update
		// ----------------
		public static string getSqlUpdate(ref s_satz satz)
		{
			// Unlike the insert, the update doubles apostrophes instead of replacing them and
			// leaves the struct unchanged.
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("UPDATE ");
			//Tabelle
			sbQry.Append(kTMPADR);
			// Text
			sbQry.Append(" SET ").Append(kADR_NAME).Append(" = '").Append(sqlText(satz.strName)).Append("'");
			sbQry.Append(", ").Append(kADR_VORNAME).Append(" = '").Append(sqlText(satz.strVorname)).Append("'");
			sbQry.Append(", ").Append(kADR_STRASSE).Append(" = '").Append(sqlText(satz.strStrasse)).Append("'");
			// Text mit ', da char
			sbQry.Append(" WHERE ").Append(kADRNRGES).Append(" = '").Append(sqlText(satz.strAdrNrGes)).Append("'");
			return sbQry.ToString();
		}		
	}
}
