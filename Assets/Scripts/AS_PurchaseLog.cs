using System;

/// <summary>
/// A store purchase kept until the server has credited it: received is 1 once the server answered,
/// error is 1 when it refused the receipt.
/// </summary>
[Serializable]
public class AS_PurchaseLog
{
	public int timestamp;
	public int count;
	public string receipt = "";
	public int received;
	public int error;
}
