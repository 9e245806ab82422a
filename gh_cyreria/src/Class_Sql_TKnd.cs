/*
 * Builds SQL text for the TKnd table as strings for a caller to run. Every text value passes
 * through sqlText, which doubles apostrophes so they stay inside the quoted literal, and the
 * numeric key goes in unquoted. The select reads fourteen columns, while the insert writes five
 * and the update only three, and the ref struct is read but never changed.
 */
namespace gh_cyreria
{
	using System;
	
	internal class Class_Sql_TKnd
	{
		// Tabelle KUNDE
		public const string kTAB_KUNDE = "TKnd";
		public const string kKndNr = "KndNr";
		public const string kKndNNm = "KndNNm";
		public const string kKndVNm = "KndVNm";
		public const string kKndStr = "KndStr";
		public const string kKndHsNr = "KndHsNr";
		public const string kKndPlz = "KndPlz";
		public const string kKndOrt = "KndOrt";
		const string kKndTel1 = "KndTel1";
		const string kKndTel2 = "KndTel2";
		const string kKndFax = "KndFax";
		const string kKndAnr = "KndAnr";
		const string kKndBAnr = "KndBAnr";
		public const string kKndBmk = "KndBmk";
		const string kKndZHd = "KndZHd";

		// Öffentliche Datenstruktur
		public struct s_satz
		{
			public long lID;
			public string strName;
			public string strVorname;
			public string strStrasse;
			public string strBemerkung;
		};
		
		
		// Konstruktoren
		private Class_Sql_TKnd()
		{
		} // Konstruktor
		
		
		// Text für SQL: ' verdoppeln
		private static string sqlText(string strText)
		{
			// Doubling lets SQL read the quote as a character, so it's becomes it''s. Null stays
			// null, and StringBuilder.Append(null) adds nothing, so a null field ends up as an
			// empty '' literal.
			return strText == null ? strText : strText.Replace("'", "''");
		}
		
		
		// Sql anlegen
		// -----------
		public static string getSqlQry()
		{
			// Ordinals run from KndNr at 0 to KndZHd at 13, and index-based readers depend on this
			// order.
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("select ");
			sbQry.Append(kKndNr);
			sbQry.Append(", ").Append(kKndNNm);
			sbQry.Append(", ").Append(kKndVNm);
			sbQry.Append(", ").Append(kKndStr);
			sbQry.Append(", ").Append(kKndHsNr);
			sbQry.Append(", ").Append(kKndPlz);
			sbQry.Append(", ").Append(kKndOrt);
			sbQry.Append(", ").Append(kKndTel1);
			sbQry.Append(", ").Append(kKndTel2);
			sbQry.Append(", ").Append(kKndFax);
			sbQry.Append(", ").Append(kKndAnr);
			sbQry.Append(", ").Append(kKndBAnr);
			sbQry.Append(", ").Append(kKndBmk);
			sbQry.Append(", ").Append(kKndZHd);
			sbQry.Append(" from ").Append(kTAB_KUNDE);
			return sbQry.ToString();
		}
		
		
		// Einfügen
		// --------
		public static string getSqlInsert(ref s_satz satz)
		{
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("INSERT INTO ");
			// Tabelle
			sbQry.Append(kTAB_KUNDE);
			// Only five columns are listed; the other nine selected columns are not set by this
			// statement.
			sbQry.Append(" (").Append(kKndNr).Append(", ");
			sbQry.Append(kKndNNm).Append(", ");
			sbQry.Append(kKndVNm).Append(", ");
			sbQry.Append(kKndStr).Append(", ");
			sbQry.Append(kKndBmk).Append(") VALUES (");			
		
			// lID fills KndNr as a bare number, and the four text values follow in the same order
			// as the column list above.
			sbQry.Append(satz.lID).Append(", ");
			sbQry.Append("'").Append(sqlText(satz.strName)).Append("', ");
			sbQry.Append("'").Append(sqlText(satz.strVorname)).Append("', ");
			sbQry.Append("'").Append(sqlText(satz.strStrasse)).Append("', ");
			sbQry.Append("'").Append(sqlText(satz.strBemerkung)).Append("')");
			return sbQry.ToString();
		}
		
		
		// Datenbank Update
		// ----------------
		public static string getSqlUpdate(ref s_satz satz)
		{
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("UPDATE ");
			//Tabelle
			sbQry.Append(kTAB_KUNDE);
			// strBemerkung is not written here and KndNr only selects the row, so the update
			// touches just KndNNm, KndVNm and KndStr.
			sbQry.Append(" SET ").Append(kKndNNm).Append(" = '").Append(sqlText(satz.strName)).Append("', ");
			sbQry.Append(kKndVNm).Append(" = '").Append(sqlText(satz.strVorname)).Append("', ");
			sbQry.Append(kKndStr).Append(" = '").Append(sqlText(satz.strStrasse)).Append("'");
			// Hier ohne ' , da numerisch
			sbQry.Append(" WHERE ").Append(kKndNr).Append(" = ").Append(satz.lID);
			return sbQry.ToString();
		}	
	}
}
