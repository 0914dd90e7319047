/*
 * Result of an operation that converts to bool: success has no message, failure carries a message
 * and details.
 */
using System;

public class OperationStatus
{
	public OperationStatus()
	{
	}

	public String Message { get; private set; }
	public String DetailedMessage { get; private set; }

    public static OperationStatus Failure(string message, string detailedMessage)
	{
		return new OperationStatus
		{ Message = message, DetailedMessage = detailedMessage };
	}

	public static OperationStatus Success()
	{
		return new OperationStatus();
	}

    public static implicit operator bool(OperationStatus s)
    {
        // True when Message is null, so Success() is true; Failure is false only when its message
        // is non-null.
        return s.Message == null;
    }
}
