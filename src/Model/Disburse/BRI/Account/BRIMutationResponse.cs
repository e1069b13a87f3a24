/*
 * Holds a BRI account mutation reply: a status flag and a list of Data rows in which every value,
 * amounts and balances included, is a string.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.Disburse.BRI.Account {
	public class BRIMutationResponse {
		public class Data {
			public string jenis_tran { get; set; }
			public string nomor_rekening { get; set; }
			public string tanggal_tran { get; set; }
			public string posisi_neraca { get; set; }
			public string mutasi_debet { get; set; }
			public string mutasi_kredit { get; set; }
			public string mata_uang { get; set; }
			public string ket_tran { get; set; }
			public string kode_tran { get; set; }
			public string nomor_reff { get; set; }
			public string channel_id { get; set; }
			public string saldo_awal_mutasi { get; set; }
			public string saldo_akhir_mutasi { get; set; }
		}
		public bool status { get; set; }
		/// <summary>
		/// Starts as an empty list, so a reply with no rows still gives a list that can be counted
		/// or looped over without a null check.
		/// </summary>
		public List<Data> data = new List<Data>();
	}
}
