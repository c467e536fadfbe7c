using MimeKit;


namespace QuaraNo.Cms.Mailing.BounceDetect;

public static class MimekitExtensions
{
	/// <summary>
	/// Determines whether [is automatic reply] [the specified message].
	/// </summary>
	/// <param name="message">The message.</param>
	/// <returns>
	///   <c>true</c> if [is automatic reply] [the specified message]; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsAutoReply( this MimeMessage message )
	{
		//prevent auto replies from loop - https://stackoverflow.com/questions/4993444/prevent-auto-replies-from-auto-responders
		foreach (var header in message.Headers)
		{
			switch (header.Id)
			{
				case HeaderId.AutoSubmitted:
				case HeaderId.Autosubmitted:
					// Any Auto-Submitted value except "no", compared case-insensitively, counts as
					// automatic; an explicit "no" means a person sent it.
					if (!string.Equals( header.Value , "no" , System.StringComparison.OrdinalIgnoreCase ))
					{
						return true;
					}
					break;
				// Other Precedence values such as "bulk" or "list" do not count as automatic
				// replies here.
				case HeaderId.Precedence:
					if (string.Equals( header.Value , "auto_reply" , System.StringComparison.OrdinalIgnoreCase ))
					{
						return true;
					}
					break;
			}
			//https://support.mozilla.org/en-US/kb/avoiding-vacation-auto-reply-loops
			if (string.Equals( "X-Autoreply" , header.Field , System.StringComparison.OrdinalIgnoreCase ))
			{
				return true;
			}
			//https://support.mozilla.org/en-US/kb/avoiding-vacation-auto-reply-loops
			if (string.Equals( "X-Autorespond" , header.Field , System.StringComparison.OrdinalIgnoreCase ))
			{
				return true;
			}
		}
		// Reached only when no header marked the message as automatic, including when there are no
		// headers at all.
		return false;
	}
}
