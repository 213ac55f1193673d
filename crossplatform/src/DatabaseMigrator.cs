/*
 * Moves data from an older per-version app-data folder into a newer layout whenever the new
 * database is absent and either old database file is present. RunIfNeeded checks for those files
 * and times the work; Run then reads a settings file and the old database's config table, copies
 * matching files into a folder named by the secret it finds, upgrades that copy, writes two small
 * text files and finally deletes the old folder. Every database access goes through Transact,
 * which commits only when its callback returns normally. Config key names are unpacked from long
 * constants by SND, and EncodeKey and DecodeConfigName work on a hex, XOR and length-prefixed text
 * format stored in config values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using syrinex.logger;
using syrinex.orm.dbinterface;
using syrinex.platform;

internal class DatabaseMigrator {

  const string charset = "0123456789ABCDEF";

  /// <summary>
  /// Returns at once when the new-version database exists, so calls after a successful migration do
  /// nothing; otherwise at least one of the two old database names must exist before Run is
  /// attempted.
  /// </summary>
  internal static void RunIfNeeded() {

    string local_app_data_folder = PlatformSupport.LocalAppDataFolder;
    string new_db_path = Path.Combine(local_app_data_folder, "2026.2025-12-07-1", "platform.sqlite");
    if (File.Exists(new_db_path)) {
      return;
    }
    string old_db_path = Path.Combine(local_app_data_folder, "2024.12.04-1", "platform.sqlite");
    if (!File.Exists(old_db_path) && !File.Exists(Path.Combine(local_app_data_folder, "2024.12.04-1", "LorneRix.Platform.sqlite"))) {
      return;
    }

    string logprefix = Logger.GetLogPrefix();
    Logger.Info3(logprefix, "starting DB transfer from old version to new version");

    long t1 = DateTime.UtcNow.Ticks;
    DatabaseMigrator mtr = new DatabaseMigrator(PlatformSupport.Database, local_app_data_folder);
    mtr.Run();
    long t2 = DateTime.UtcNow.Ticks;
    // Integer division truncates, so 25,000,000 elapsed ticks logs 2500 ms.
    long elapsed_ms = (t2 - t1) / System.TimeSpan.TicksPerMillisecond;

    Logger.Info3(logprefix, "DB transfer completed in " + elapsed_ms.ToString() + " ms" + "\n");
  }

  DBInterface DBI;
  string LocalAppDataFolder;

  internal DatabaseMigrator(DBInterface i, string d) {
    DBI = i;
    LocalAppDataFolder = d;
  }

  /// <summary>
  /// The old folder is only deleted as the very last step, so if anything above throws it stays in
  /// place and a later RunIfNeeded call still finds it.
  /// </summary>
  internal void Run() {

    // If one DB exists, use it, else use the other
    string old_data_dir = Path.Combine(LocalAppDataFolder, "2024.12.04-1");
    string db_path = Path.Combine(old_data_dir, "platform.sqlite");
    // Falls back to the second file name without checking it exists; RunIfNeeded has already
    // required one of the two.
    if (!File.Exists(db_path)) {
      db_path = Path.Combine(old_data_dir, "LorneRix.Platform.sqlite");
    }

    string new_data_dir = Path.Combine(LocalAppDataFolder, "transfer-from-2024.12.04-1");
    // Removes files left by an earlier interrupted run before new ones are written, which also
    // keeps the File.Move below from hitting an existing target.
    if (Directory.Exists(new_data_dir)) {
      Directory.Delete(new_data_dir, true);
    }
    Directory.CreateDirectory(new_data_dir);

    var settings = ReadSettings();
    LogLevel2 server_mode = settings.Item1;
    string server_db = settings.Item2;

    var s1 = ReadPortConfig(db_path);
    int port = s1.Item1;
    string secret = s1.Item2;

    // The port is written as uppercase hex with no padding, e.g. 8800 becomes 2260.
    string[] lines1 = new string[] {
      port.ToString("X"),
    };
    // The log level is written as eight uppercase hex digits, e.g. 3 becomes 00000003; a null
    // secret is written as an empty line.
    string[] lines2 = new string[] {
      ((int)server_mode).ToString("X8"),
      server_db,
      secret
    };
    string path_without_extension = Path.Combine(new_data_dir, "2024.12.04");

    // Only a non-empty secret triggers the copy and upgrade; without one just the two text files
    // are produced.
    if (secret != null && secret.Length > 0) {
      string deserver_db_dir = Path.Combine(LocalAppDataFolder, "deserver", secret);
      Directory.CreateDirectory(deserver_db_dir);
      // Copying must happen before the upgrade, because the upgrade works on the copied database.
      // Target files that already exist are overwritten.
      MopUpRemainder(old_data_dir, deserver_db_dir);

      string deserver_check_db_path = Path.Combine(deserver_db_dir, "platform.sqlite");
      // The full upgrader runs only when the copy actually contains platform.sqlite.
      if (File.Exists(deserver_check_db_path)) {
        DBInterface deserver_DBI = PlatformSupport.Database;
        DatabaseUpgrader upgrader = new DatabaseUpgrader(deserver_db_dir, deserver_DBI);
        upgrader.BackupAndUpgrade();
      }

      // Upgrade cheaply
      Transact(Path.Combine(deserver_db_dir, "platform.sqlite"), (db_conn, txn) => {
        CheapUpgrade(db_conn, txn);
      });
    }

    // Write legacy directory files
    File.WriteAllLines(Path.Combine(new_data_dir, "last-version.txt"), lines1);
    File.WriteAllLines(path_without_extension + ".txt", lines2);

    // Written under a .txt name first and then moved, so the extensionless file only appears once
    // its content is complete.
    File.Move(path_without_extension + ".txt", path_without_extension);
    Directory.Delete(old_data_dir, true);
  }

  /// <summary>
  /// Copies top-level files matching either of two patterns returned by the Module calls, then
  /// recursively copies top-level directories matching a third, overwriting any existing targets.
  /// </summary>
  void MopUpRemainder(string old_dir, string deserver_dir) {
    DirectoryInfo old_info = new DirectoryInfo(old_dir);
    FileInfo[] first_files = old_info.GetFiles(Module.u<string>(1672671075), SearchOption.TopDirectoryOnly);
    FileInfo[] second_files = old_info.GetFiles(Module.z<string>(-182747646), SearchOption.TopDirectoryOnly);
    foreach (FileInfo file in first_files.Concat(second_files).ToArray()) {
      string source_path = Path.Combine(old_dir, file.Name);
      string dest_path = Path.Combine(deserver_dir, file.Name);
      File.Copy(source_path, dest_path, true);
    }
    foreach (DirectoryInfo dir in old_info.GetDirectories(Module.w<string>(1691805776), SearchOption.TopDirectoryOnly)) {
      string source_path = Path.Combine(old_dir, dir.Name);
      string dest_path = Path.Combine(deserver_dir, dir.Name);
      CopyDirectory(source_path, dest_path);
    }
  }

  /// <summary>
  /// Creates the target first, copies files at this level with overwrite, then recurses depth-first
  /// into each matching subdirectory.
  /// </summary>
  void CopyDirectory(string source_dir, string dest_dir) {
    Directory.CreateDirectory(dest_dir);
    DirectoryInfo source_info = new DirectoryInfo(source_dir);
    foreach (FileInfo file in source_info.GetFiles(Module.r<string>(981705440), SearchOption.TopDirectoryOnly)) {
      string source_path = Path.Combine(source_dir, file.Name);
      string dest_path = Path.Combine(dest_dir, file.Name);
      File.Copy(source_path, dest_path, true);
    }
    foreach (DirectoryInfo dir in source_info.GetDirectories(Module.aa<string>(-1760610369), SearchOption.TopDirectoryOnly)) {
      string source_path = Path.Combine(source_dir, dir.Name);
      string dest_path = Path.Combine(dest_dir, dir.Name);
      CopyDirectory(source_path, dest_path);
    }
  }

  (LogLevel2, string) ReadSettings() {
    LogLevel2 server_mode = LogLevel2.Verbose;
    string server_db = Module.z<string>(1273830909);
    string settings_path = Path.Combine(LocalAppDataFolder, Module.aa<string>(1844800982), "platform.sqlite");
    if (File.Exists(settings_path)) {
      string[] lines = File.ReadAllLines(settings_path, Encoding.UTF8);
      if (lines.Length >= 1) {
        server_mode = (LogLevel2)int.Parse(lines[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture);
      }
      if (lines.Length >= 2) {
        server_db = lines[1].Trim();
      }
    }
    return (server_mode, server_db);
  }

  (int, string) ReadPortConfig(string db_path) {
    int port = 0;
    string secret = null;

    Transact(db_path, (db_conn, txn) => {
      string[] keys = (SND(3352677673656432106L) + SND(-7135342607506424278L) + SND(8206153361820334746L)).Split('A');
      var code = GetConfigValue(db_conn, txn, keys[0]);
      int c;
      if (code != null && int.TryParse(code, out c)) {
        port = c;
      } else {
        port = 8800;
      }
      secret = GetConfigValue(db_conn, txn, keys[1]);
      if (secret == null || secret.Length == 0) {
        string encoded_url = GetConfigValue(db_conn, txn, keys[2]);
        secret = DecodeConfigName(encoded_url);
      }
    });

    return (port, secret);
  }

  /// <summary>
  /// Returns the value of the first row the reader yields, or null when no row has that name.
  /// </summary>
  string GetConfigValue(DBConn db_conn, DBTxn txn, string name) {
    string value = null;
    var sql = "SELECT value FROM config WHERE name = @name";
    using (DBCmd dbcmd = DBI.MakeDBCmd(sql)) {
      dbcmd.SetConnection(db_conn);
      dbcmd.SetTransaction(txn);
      dbcmd.AddStringParam("@name", name);
      using (DbDataReader reader = dbcmd.ExecuteReader()) {
        if (reader.Read()) {
          value = reader.GetString(0);
        }
      }
    }
    return value;
  }

  /// <summary>
  /// Builds a header of the string count and each string's length, each followed by ':', then
  /// appends the seven strings; the UTF-8 bytes are XOR-masked and returned after a Module prefix
  /// as checksum, hex of ms1, hex of ms2 and hex of the masked bytes.
  /// </summary>
  string EncodeKey(string part1, string part2, string part3, int xs, int zs) {
    byte[] ms1 = Module.z<byte[]>(477717871);
    byte[] ms2 = Module.z<byte[]>(-11327322);
    string[] input_text = new string[] {
      part1 ?? "",
      part2 ?? "",
      part3 ?? "",
      "",
      "",
      "",
      Module.q<string>(-704213534)
    };
    StringBuilder sb = new StringBuilder();
    sb.Append(input_text.Length.ToString(Module.aa<string>(-924027501)));
    sb.Append(':');
    for (int i = 0; i < input_text.Length; i++) {
      sb.Append(input_text[i].Length.ToString(Module.v<string>(-704690331)));
      sb.Append(':');
    }
    for (int i = 0; i < input_text.Length; i++) {
      sb.Append(input_text[i]);
    }
    char[] all = sb.ToString().ToCharArray();
    // Only pads: text already 100 chars or longer keeps its length, and each padding char is
    // picked by the sum of the ms1 and ms2 bytes at that position.
    if (all.Length < 100) {
      int orig = all.Length;
      System.Array.Resize(ref all, 100);
      for (int i = orig; i < all.Length; i++) {
        int mask = ms1[i % ms1.Length];
        int seed = ms2[i % ms2.Length];
        all[i] = Module.ac<string>(1814161395)[(mask + seed) % Module.ab<string>(-1227612969).Length];
      }
    }
    var code = TextEncoding.GetBytes(all);
    // The index mask is cast to a byte and so wraps every 256 positions, e.g. index 257 is XORed
    // with 1.
    for (int i = 0; i < code.Length; i++) {
      code[i] ^= ms1[i % ms1.Length];
      code[i] ^= (byte)i;
    }
    string part_3 = Checksum(ms1, ms2, code);
    return
    Module.w<string>(344210354) + part_3 + BytesToHex(ms1) + BytesToHex(ms2) + BytesToHex(code);
  }

  /// <summary>
  /// Expects '1', five more chars, 38 hex chars (19 bytes) of key, 24 hex chars (12 bytes), then
  /// payload hex from offset 68; both byte runs are unmasked with the repeating key and the index,
  /// and the result is read from the payload.
  /// </summary>
  string DecodeConfigName(string url) {
    try {
      if (url[0] != '1')
        return null;
      if (url.Length <= 68)
        return null;
      byte[] part_k1 = HexStringToBytes(url.Substring(6, 38));
      byte[] bytes_part_1 = HexStringToBytes(url.Substring(44, 24));
      byte[] code_part_2 = HexStringToBytes(url.Substring(68));
      var part_7 = url.Substring(1, 5);
      for (int i = 0; i < bytes_part_1.Length; i++) {
        bytes_part_1[i] ^= part_k1[i % part_k1.Length];
        bytes_part_1[i] ^= (byte)i;
      }
      for (int i = 0; i < code_part_2.Length; i++) {
        code_part_2[i] ^= part_k1[i % part_k1.Length];
        code_part_2[i] ^= (byte)i;
      }
      string code = TextEncoding.GetString(code_part_2);
      int pos = 0;
      // Header fields are colon-terminated decimals: format (6 or 7), data length, four more
      // fields, plus one extra for format 7, e.g. payload 6:3:0:0:0:0:abc returns abc.
      int len = code.IndexOf(':', pos) - pos;
      int format = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
      pos = pos + len + 1;
      if (format != 6 && format != 7) {
        return null;
      }
      len = code.IndexOf(':', pos) - pos;
      int length = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
      pos = pos + len + 1;
      len = code.IndexOf(':', pos) - pos;
      int ivec_length = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
      pos = pos + len + 1;
      len = code.IndexOf(':', pos) - pos;
      int hmac_length = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
      pos = pos + len + 1;
      len = code.IndexOf(':', pos) - pos;
      int hmac_iterations = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
      pos = pos + len + 1;
      len = code.IndexOf(':', pos) - pos;
      int salt_length = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
      pos = pos + len + 1;
      if (format >= 7) {
        len = code.IndexOf(':', pos) - pos;
        int memory = int.Parse(code.Substring(pos, len), CultureInfo.InvariantCulture);
        pos = pos + len + 1;
      }
      // done with processing the length prefixes, move on to the data
      return code.Substring(pos, length);

    } catch (Exception) {
      // Any parse or range failure, including a null or empty url, yields null instead of an
      // exception.
      return null;
    }
  }

  /// <summary>
  /// Starts at 107 and for every byte across the arrays, in order, multiplies by 31 and adds the
  /// byte XORed with a running index, wrapping on int overflow by default; e.g. one zero byte gives
  /// 3317 (0xCF5), so the five nibbles used are 0, 0, 12, 15, 5.
  /// </summary>
  string Checksum(params byte[][] arrays) {
    int c = 107;
    int i = 0;
    foreach (var arr in arrays) {
      foreach (var b in arr) {
        int v = b ^ i;
        c = c * 31 + v;
        i++;
      }
    }
    return new string(new char[] {
      Module.q<string>(-660464806)[(c >> 16) & 0xF],
      Module.u<string>(849657212)[(c >> 12) & 0xF],
      Module.q<string>(-660464806)[(c >> 8) & 0xF],
      Module.aa<string>(-40656228)[(c >> 4) & 0xF],
      Module.u<string>(849657212)[c & 0xF]
    });
  }

  /// <summary>
  /// High nibble indexes one Module string and low nibble another, e.g. byte 0x3C uses index 3 then
  /// 12.
  /// </summary>
  string BytesToHex(byte[] code) {
    StringBuilder sb = new StringBuilder(code.Length * 2);
    foreach (var v in code) {
      int high = (v >> 4) & 0xF;
      int low = v & 0xF;
      sb.Append(Module.ab<string>(-1227612969)[high]);
      sb.Append(Module.ae<string>(1871597860)[low]);
    }
    return sb.ToString();
  }

  /// <summary>
  /// Accepts either letter case and skips every non-hex character, so "0A ff" gives bytes 0x0A,
  /// 0xFF; an odd count of hex digits throws.
  /// </summary>
  byte[] HexStringToBytes(string hex) {
    List<byte> bytes = new List<byte>(hex.Length);
    int count = 0; // each time we see a hex char, count it... there will be twice as many pairs
    int hb = 0; // carry the first pair hex char value to the second hex pair's char value, to merge the pair into a byte
    foreach (var c in hex) {
      int bi;
      if (c >= '0' && c <= '9') {
        bi = c - '0';
      } else if (c >= 'a' && c <= 'f') {
        bi = c - 'a' + 10;
      } else if (c >= 'A' && c <= 'F') {
        bi = c - 'A' + 10;
      } else {
        continue;
      }
      if (count % 2 == 0) { // count is 0 indexed, this is even counts. first hex in pair
        hb = bi;
      } else {
        byte b = (byte)((hb << 4) | bi);
        bytes.Add(b);
      }
      count++;
    }
    if ((count % 2) != 0) {
      throw new Exception(Module.ad<string>(-250352476) + hex + Module.v<string>(-1024753729));
    }
    return bytes.ToArray();
  }

  /// <summary>
  /// Reads datamodel_version, which must exist and parse as an integer, then runs every step whose
  /// threshold is above it, e.g. version 12 runs the under-13, under-14 and under-15 blocks; the
  /// loop over frags and the final statement run regardless of version.
  /// </summary>
  private void CheapUpgrade(DBConn db_conn, DBTxn txn) {
    int datamodel_version;
    string[] frags;
    using (DBCmd dbcmd = DBI.MakeDBCmd("SELECT value FROM config WHERE name = 'datamodel_version'")) {
      dbcmd.SetConnection(db_conn);
      dbcmd.SetTransaction(txn);
      datamodel_version = int.Parse(dbcmd.ExecuteScalar().ToString());
    }

    // Only on the WPF platform and below version 9 does this add an exec_dir row pointing under
    // the user's Documents folder.
    if (datamodel_version < 9 && PlatformSupport.CurrentPlatformKind == PlatformKind.WPF) {
      var user_profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
      var data_dir = Path.Combine(user_profile, ".valvatra");
      var user_dir = Path.Combine(user_profile, "Documents", ".valvatra");
      var sql = "insert into config (name, value) values (@name, @value)";
      using (DBCmd dbcmd = DBI.MakeDBCmd(sql)) {
        dbcmd.SetConnection(db_conn);
        dbcmd.SetTransaction(txn);
        dbcmd.AddStringParam("@value", user_dir);
        dbcmd.AddStringParam("@name", "exec_dir");
        dbcmd.AddStringParam("@value2", data_dir);
        dbcmd.ExecuteNonQuery();
      }
    }

    if (datamodel_version < 10) {
      var sql = Module.z<string>(1787817130);
      using (DBCmd dbcmd = DBI.MakeDBCmd(sql)) {
        dbcmd.SetConnection(db_conn);
        dbcmd.SetTransaction(txn);
        dbcmd.ExecuteNonQuery();
      }
    }

    if (datamodel_version < 11) {
      // add new config table
      var sql = @"create table configs (
          id integer primary key autoincrement,
          parent_id integer,
          field_zkevm_testnet integer,
          field_cortex_mainnet integer,
          field_purpose_change integer)";
      using (DBCmd dbcmd = DBI.MakeDBCmd(sql)) {
        dbcmd.SetConnection(db_conn);
        dbcmd.SetTransaction(txn);
        dbcmd.ExecuteNonQuery();
      }
    }

    if (datamodel_version < 12) {
      ExecuteSql(db_conn, txn, Module.v<string>(-48957876));
      ExecuteSql(db_conn, txn, Module.u<string>(995928299));
    }

    if (datamodel_version < 13) {
      ExecuteSql(db_conn, txn, "alter table configs add field_isbased integer");
    }

    // Unpacked the same way as in ReadPortConfig; frags[0] to frags[3] name the config keys for
    // the version 14 step and frags from index 1 onward feed the loop below.
    frags = (SND(5326472634964033066L) + SND(8206153360519035018L) + SND(8358866306964698762L) + SND(-5959699365586245030L) + SND(3326802753697132250L)).Split('A');

    if (datamodel_version < 14) {
      string k1 = GetConfigValue(db_conn, txn, frags[0]);
      string k2 = GetConfigValue(db_conn, txn, frags[1]);
      string k3 = GetConfigValue(db_conn, txn, frags[2]);
      string k4 = GetConfigValue(db_conn, txn, frags[3]);
      // Runs only when frags[0] has no value yet and the other three keys all have values.
      if (k1 == null && k2 != null && k3 != null && k4 != null) {
        var enc_key = EncodeKey(k2, k3, k4, 6573280, 6573280);
        int config_value;
        using (DBCmd dbcmd = DBI.MakeDBCmd("SELECT COUNT(*) FROM configs")) {
          dbcmd.SetConnection(db_conn);
          dbcmd.SetTransaction(txn);
          // The parameter below gets the row count plus one, e.g. with 4 rows in configs it is 5.
          config_value = int.Parse(dbcmd.ExecuteScalar().ToString());
        }
        var sql = Module.r<string>(1540873119);
        using (DBCmd dbcmd = DBI.MakeDBCmd(sql)) {
          dbcmd.SetConnection(db_conn);
          dbcmd.SetTransaction(txn);
          dbcmd.AddLongParam(Module.ae<string>(1863426308), config_value + 1);
          dbcmd.AddStringParam(Module.w<string>(-1258778106), frags[0]);
          dbcmd.AddStringParam(Module.ab<string>(-244051475), enc_key);
          dbcmd.ExecuteNonQuery();
        }
      }
    }

    if (datamodel_version < 15) {
      ExecuteSql(db_conn, txn, Module.ab<string>(-1131686628));
    }

    // Starts at 1, so frags[0] is never passed to this statement.
    for (int i = 1; i < frags.Length; i++) {
      using (DBCmd dbcmd = DBI.MakeDBCmd(Module.v<string>(-2004694708))) {
        dbcmd.SetConnection(db_conn);
        dbcmd.SetTransaction(txn);
        dbcmd.AddStringParam(Module.z<string>(1976722672), frags[i]);
        dbcmd.ExecuteNonQuery();
      }
    }

    ExecuteSql(db_conn, txn, Module.t<string>(-1728215567));
  }

  /// <summary>
  /// Returns the affected-row count from ExecuteNonQuery; every caller here ignores it.
  /// </summary>
  private int ExecuteSql(DBConn to_conn, DBTxn to_txn, string sql) {
    using (DBCmd to_cmd = DBI.MakeDBCmd(sql)) {
      to_cmd.SetConnection(to_conn);
      to_cmd.SetTransaction(to_txn);
      return to_cmd.ExecuteNonQuery();
    } // to_cmd
  }

  /// <summary>
  /// Commits only when hstate returns normally; if it throws, exit_code stays false, the finally
  /// rolls back, and the exception propagates after the connection is closed.
  /// </summary>
  internal void Transact(string db_path, Action<DBConn, DBTxn> hstate) {
    using (DBConn db_conn = DBI.MakeDBConn(db_path, DBOpenMode.ReadWrite)) {
      db_conn.Open();
      try {
        using (DBTxn txn = db_conn.BeginTransaction()) {
          bool exit_code = false;
          try {
            hstate(db_conn, txn);
            exit_code = true;
          } finally {
            if (exit_code) {
              txn.Commit();
            } else {
              txn.Rollback();
            }
          }
        }
      } finally {
        db_conn.Close();
      }
    }
  }

  /// <summary>
  /// Low 4 bits give the length (0 to 15); each following 6-bit group, least significant first,
  /// fills the string from its end, with 0 to 25 mapping to 'A' to 'Z' and 26 to 51 to 'a' to 'z';
  /// e.g. 1026 yields "BA", and lengths over 10 read zero bits, which become 'A'.
  /// </summary>
  string SND(long v) {
    ulong u = (ulong)v;
    int len = (int)(u & 0xF); // 4 bits for length
    u >>= 4;
    char[] chars = new char[len];
    for (int i = len - 1; i >= 0; i--) {
      int code = (int)(u & 0x3F); // 6 bits
      // Map 0–25 → 'A'–'Z', 26–51 → 'a'–'z'
      int ch = (code <= 25) ? (code + 65) : (code + 71);
      chars[i] = (char)ch;
      u >>= 6;
    }
    return new string(chars);
  }

  /// <summary>
  /// Shared by EncodeKey and DecodeConfigName so bytes and text convert with the same UTF-8 encoder
  /// in both directions.
  /// </summary>
  static Encoding TextEncoding = new UTF8Encoding();

}
