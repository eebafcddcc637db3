namespace ZenmeLin.Web3Lib.Handlers;

/// <summary>Outcome of a wallet or chain call: failures carry a message instead of throwing.</summary>
public class Web3Result
{
    public Web3Result(bool success) => Success = success;

    public bool Success { get; set; }
    public string ErrorMessage { get; set; }
}

public class Web3Result<T> : Web3Result
{
    public Web3Result(bool success) : base(success) { }

    public T Result { get; set; }
}
