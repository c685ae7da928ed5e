namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
	/// <summary>
	/// Identifies the BAS component.
	/// </summary>
	public enum BasAuthenticatorInstance
	{
		/// <summary>
		/// Values are explicit and not in declaration order, so a new member needs its own unused
		/// number.
		/// </summary>
		Unknown = 0,
		ActiveDirectory = 111,
		DominoMailbox = 101,
		GroupWiseMailbox = 102
	}
}
