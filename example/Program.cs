// The start: calls each of Program's jobs as the game would and prints what comes back.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

// LogRotator: two lines in one tab (the second removes its key), a breadcrumb, then the tab cleared.
LogRotator.LogFlow("Lobby", "state", "enter");
LogRotator.LogFlow("Lobby", "state", null);
LogRotator.LeaveBreadcrumb("open shop");
PrintTabs();
LogRotator.ClearLogFlow("Lobby");
PrintTabs();
Console.WriteLine("breadcrumbs: " + string.Join(", ", Bugsnag.Breadcrumbs));

// HTTPHelper: a session with two driver packets, then one basic encryption packet.
HTTPHelper.SetSession(20241);
for (int i = 0; i < 2; i++) {
	uint seq;
	string sent = HTTPHelper.CreateDriverPacket("{\"cmd\":\"ping\",\"n\":" + i + "}", out seq);
	Console.WriteLine("driver packet {0}: {1} -> {2}", seq, sent, HTTPHelper.RetrievePacket(sent));
}

uint basicSeq;
string basic = HTTPHelper.CreateBasicEncryptionPacket("{\"cmd\":\"login\"}", out basicSeq);
Console.WriteLine("basic packet {0}: {1} -> {2}", basicSeq, basic, HTTPHelper.RetrieveBasicEncryptionPacket(basic));

// DecryptedInfo: original size, IV, then AES-CBC data padded to whole blocks.
string key = "0123456789abcdef";
byte[] original = Encoding.UTF8.GetBytes("asset bundle bytes");
byte[] contents;
using (Aes aes = Aes.Create()) {
	aes.Key = Encoding.ASCII.GetBytes(key);
	byte[] padded = new byte[(original.Length + 15) / 16 * 16];
	original.CopyTo(padded, 0);
	byte[] data = aes.EncryptCbc(padded, aes.IV, PaddingMode.None);
	contents = BitConverter.GetBytes((ulong)original.Length).Concat(aes.IV).Concat(data).ToArray();
}

DecryptedInfo info = new DecryptedInfo(contents, key);
byte[] plain = info.Decryptor.TransformFinalBlock(info.EncryptedData, 0, info.EncryptedData.Length);
Console.WriteLine("decrypted {0} bytes: {1}", info.OriginFileSize, Encoding.UTF8.GetString(plain, 0, (int)info.OriginFileSize));
info.FreeCipher();

static void PrintTabs()
{
	foreach (var tab in Bugsnag.Tabs) {
		Console.WriteLine("[{0}] {1}", tab.Key, string.Join(", ", tab.Value.OrderBy(kv => kv.Key).Select(kv => kv.Key + " = " + kv.Value)));
	}
}
