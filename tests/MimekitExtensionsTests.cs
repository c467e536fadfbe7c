/*
 * Checks IsAutoReply against one header per case: Auto-Submitted other than No, Precedence
 * auto_reply, X-Autoreply and X-Autorespond mark a reply, while Precedence bulk and a plain
 * subject do not.
 */
using Xunit;

namespace QuaraNo.Cms.Mailing.BounceDetect.Tests;

public class MimekitExtensionsTests
{
	[Theory]
	[InlineData( "Auto-Submitted: auto-replied" , true )]
	[InlineData( "Auto-Submitted: No" , false )]
	[InlineData( "Precedence: auto_reply" , true )]
	[InlineData( "Precedence: bulk" , false )]
	[InlineData( "X-Autoreply: yes" , true )]
	[InlineData( "X-Autorespond: yes" , true )]
	[InlineData( "Subject: hello" , false )]
	public void IsAutoReply_ReadsTheHeaders( string header , bool expected )
	{
		Assert.Equal( expected , Messages.Parse( header + "\n\nbody\n" ).IsAutoReply() );
	}
}
