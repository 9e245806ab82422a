/*
 * Builds SQL command text for the TAft table and returns it as strings; nothing here opens a
 * connection or runs a statement. All members are static and share only the column-name constants.
 * getSqlInsert and getSqlUpdate take the record by ref and write the apostrophe-stripped
 * description and remark back into the caller's struct before building the text. getSqlQryCount
 * counts the rows for one AftNr, so a result of 0 means no such row exists.
 */
namespace gh_cyreria
{
	using System;

	internal class Class_Sql_TAft
	{
		// Tabelle AUFTRAG
		public const string kTAB_AUFTRAG = "TAft";
		public const string kAftNr = "AftNr";
		const string kAftDt = "AftDt";
		public const string kAftKndNr = "AftKndNr";
		public const string kAftBz = "AftBz";
		const string kAftSm = "AftSm";
		public const string kAftAbg = "AftAbg";
		public const string kAftBmk = "AftBmk";
		const string kAftSSt = "AftSSt";
		const string kAftPro = "AftPro";
		const string kAftStL = "AftStL";

		// Öffentliche Datenstruktur
		public struct s_satz
		{
			public long lAftNr;
			public long lAftKndNr;
			public string strAftBz;
			public string strAftAbg;
			public string strAftBmk;
			public decimal mAftSm;
			public string strAftDt;
		};
		
		
		// Konstruktoren
		public Class_Sql_TAft()
		{
		} // Konstruktor
		
		
		// Sql anlegen
		// -----------
		public static string getSqlQry()
		{
			// Column order sets the reader ordinals: AftNr is 0, AftDt 1, AftKndNr 2, and so on up
			// to AftStL at 9, so any code that reads results by index must change along with this
			// list.
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("select ");
			sbQry.Append(kAftNr);
			sbQry.Append(", ").Append(kAftDt);
			sbQry.Append(", ").Append(kAftKndNr);
			sbQry.Append(", ").Append(kAftBz);
			sbQry.Append(", ").Append(kAftSm);
			sbQry.Append(", ").Append(kAftAbg);
			sbQry.Append(", ").Append(kAftBmk);
			sbQry.Append(", ").Append(kAftSSt);
			sbQry.Append(", ").Append(kAftPro);
			sbQry.Append(", ").Append(kAftStL);
			sbQry.Append(" from ").Append(kTAB_AUFTRAG);
			return sbQry.ToString();
		}
		
		
		// Einfügen
		// --------
		public static string getSqlInsert(ref s_satz satz)
		{
			// The amount is rounded to two decimals with no group separator, so under a
			// comma-decimal culture 1234.5 becomes "1234,50" and then "1234.50", and -3 becomes
			// "-3.00".
			string strAftSm;

			// Wichtig, die Zahlen müssen mit . anstatt , zu getrennt werden!
			strAftSm = satz.mAftSm.ToString("####0.00").Replace(",", ".");

			// Text mit ' , Datenbank meckert sonst	
			satz.strAftBz = satz.strAftBz.Replace("'", " ");
			// Both text fields must be non-null because Replace is called on them, and since satz
			// is passed by ref the caller sees the changed strings afterwards.
			satz.strAftBmk = satz.strAftBmk.Replace("'", " ");

			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("INSERT INTO ");
			// Tabelle
			sbQry.Append(kTAB_AUFTRAG);
			// Only seven columns are written; AftSSt, AftPro and AftStL are not set by this
			// statement.
			sbQry.Append(" (").Append(kAftNr).Append(", ");
			sbQry.Append(kAftDt).Append(", ");
			sbQry.Append(kAftKndNr).Append(", ");
			sbQry.Append(kAftBz).Append(", ");
			sbQry.Append(kAftSm).Append(", ");
			sbQry.Append(kAftAbg).Append(", ");
			sbQry.Append(kAftBmk).Append(") VALUES (");			
		
			// strAftDt and strAftAbg are appended without quotes, so they must already hold valid
			// SQL literal text, while the two numbers and the formatted amount go in bare as
			// numerics.
			sbQry.Append(satz.lAftNr).Append(", ");
			sbQry.Append(satz.strAftDt).Append(", ");
			sbQry.Append(satz.lAftKndNr).Append(", ");
			sbQry.Append("'").Append(satz.strAftBz).Append("', ");
			sbQry.Append(strAftSm).Append(", ");
			sbQry.Append(satz.strAftAbg).Append(", ");
			sbQry.Append("'").Append(satz.strAftBmk).Append("')");
			return sbQry.ToString();
		}
		
		
		// Datenbank Update
		// ----------------
		public static string getSqlUpdate(ref s_satz satz)
		{
			string strAftSm;
			strAftSm = satz.mAftSm.ToString("####0.00").Replace(",", ".");
			
			// Text "Bezeichnung" mit ' , Datenbank meckert sonst
			satz.strAftBz = satz.strAftBz.Replace("'", " ");
			satz.strAftBmk = satz.strAftBmk.Replace("'", " ");
			
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("UPDATE ");
			//Tabelle
			sbQry.Append(kTAB_AUFTRAG);
			// AftNr and AftKndNr are not changed here; AftNr only picks the row in the WHERE
			// clause, so if no row matches, nothing is updated.
			sbQry.Append(" SET ").Append(kAftBz).Append(" = '").Append(satz.strAftBz).Append("'");
			sbQry.Append(", ").Append(kAftSm).Append(" = ").Append(strAftSm);
			sbQry.Append(", ").Append(kAftAbg).Append(" = ").Append(satz.strAftAbg);			
			sbQry.Append(", ").Append(kAftDt).Append(" = ").Append(satz.strAftDt);
			// Bemerkung wie Bezeichnung
			sbQry.Append(" , ").Append(kAftBmk).Append(" = '").Append(satz.strAftBmk).Append("'");
			
			sbQry.Append(" WHERE ").Append(kAftNr).Append(" = ").Append(satz.lAftNr);
			return sbQry.ToString();
		}	
		
		
		// getSqlQryCount
		// --------------
		public static string getSqlQryCount(long lAftNr)
		{
			System.Text.StringBuilder sbQry = new System.Text.StringBuilder("select count (*) ");
			//Tabelle
			sbQry.Append(" from ").Append(kTAB_AUFTRAG);
			// Text ohne ', da nummeric			
			sbQry.Append(" WHERE ").Append(kAftNr).Append(" = ").Append(lAftNr);
			return sbQry.ToString();
		}
	}
}
