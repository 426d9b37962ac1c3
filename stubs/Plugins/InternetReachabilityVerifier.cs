// Stand-in for the internet reachability plug-in (not the plug-in): no verified connection unless
// the example or a test sets status.
public class InternetReachabilityVerifier
{
	public enum Status
	{
		Offline,
		PendingVerification,
		Error,
		Mismatch,
		NetVerified,
	}

	public static readonly InternetReachabilityVerifier Instance = new InternetReachabilityVerifier();

	public Status status = Status.Offline;
}
