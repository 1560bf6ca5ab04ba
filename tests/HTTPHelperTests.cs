/*
 * Round-trips text through HTTPHelper: basic packets need no session, session packets carry a
 * sequence number counting from zero, and raw packets pass through unchanged.
 */
using System;
using System.Net.Http;
using Xunit;

// HTTPHelper's session state is static: its tests stay in this one class, which runs them one at a time.
public class HTTPHelperTests
{
	[Fact]
	public void BasicEncryptionPacketComesBack()
	{
		uint seq;
		string sent = HTTPHelper.CreateBasicEncryptionPacket("{\"cmd\":\"login\"}", out seq);
		Assert.Equal(0u, seq);
		Assert.NotEqual("{\"cmd\":\"login\"}", sent);
		Assert.Equal("{\"cmd\":\"login\"}", HTTPHelper.RetrieveBasicEncryptionPacket(sent));

		// Null and empty payloads both come back as an empty JSON object.
		Assert.Equal("{}", HTTPHelper.RetrieveBasicEncryptionPacket(HTTPHelper.CreateBasicEncryptionPacket(null, out seq)));
		Assert.Equal("{}", HTTPHelper.RetrieveBasicEncryptionPacket(HTTPHelper.CreateBasicEncryptionPacket("", out seq)));
	}

	[Fact]
	public void SessionPacketsFollowTheSequenceNumber()
	{
		HTTPHelper.SetSession(777);
		uint seq;
		for (uint i = 0; i < 2623; i++) {
			string sent = HTTPHelper.CreateDriverPacket("{\"n\":" + i + "}", out seq);
			Assert.Equal(i, seq);
			Assert.Equal("{\"n\":" + i + "}", HTTPHelper.RetrievePacket(sent));
		}

		// After 2623 packets numbered 0 to 2622, the counter is back at 0.
		string stale = HTTPHelper.CreateDriverPacket("{\"n\":0}", out seq);
		Assert.Equal(0u, seq);
		HTTPHelper.RetrievePacket(stale);

		// A packet already read once must not decode to its text again, and throwing also passes.
		string other;
		try {
			other = HTTPHelper.RetrievePacket(stale);
		} catch (Exception) {
			other = null;
		}
		Assert.NotEqual("{\"n\":0}", other);

		// ExpireSession restarts the numbering; without it this packet would be number 1.
		HTTPHelper.ExpireSession();
		HTTPHelper.CreateDriverPacket("{}", out seq);
		Assert.Equal(0u, seq);
	}

	[Fact]
	public void RawPacketIsHandedOnUnchanged()
	{
		uint seq;
		Assert.Equal("{\"cmd\":\"raw\"}", HTTPHelper.CreateRawPacket("{\"cmd\":\"raw\"}", out seq));
		Assert.Equal(0u, seq);
	}
}
