/*
 * Hands out sequential interchange, group and transaction-set control numbers that survive
 * restarts by storing the counters as JSON in control_numbers.json beside the application. Each
 * public method routes to GenerateControlNumber. Under a process-wide lock, that method loads the
 * whole state, increments one counter, writes the state back and formats the new value. A missing
 * file, or JSON that deserializes to null, starts all counters at zero, so the first number of
 * each kind is 1.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace IxreNix.DaldeLio.Helpers;

public static class StateBasedControlNumberGenerator
{
    private static readonly object LockObject = new object();

    /// <summary>
    /// The path is resolved on every access from the application's base directory.
    /// </summary>
    private static string PersistenceFilePath
        => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "control_numbers.json");

    private class ControlNumberState
    {
        public int InterchangeControlNumber { get; set; } = 0;
        public int GroupControlNumber { get; set; } = 0;
        public int TransactionSetControlNumber { get; set; } = 0;
    }
    
    /// <summary>
    /// Reads the file fresh on each call, so changes made to it between calls are picked up.
    /// </summary>
    private static ControlNumberState LoadState()
    {
        if (File.Exists(PersistenceFilePath))
        {
            var json = File.ReadAllText(PersistenceFilePath);
            return JsonConvert.DeserializeObject<ControlNumberState>(json) ?? new ControlNumberState();
        }
        return new ControlNumberState();
    }

    private static void SaveState(ControlNumberState state)
    {
        var json = JsonConvert.SerializeObject(state);
        File.WriteAllText(PersistenceFilePath, json);
    }
    
    public static string GenerateInterchangeControlNumber()
    {
        return GenerateControlNumber(ControlNumberType.InterchangeControlNumber);
    }
    
    public static string GenerateGroupControlNumber()
    {
        return GenerateControlNumber(ControlNumberType.GroupControlNumber);
    }

    public static string GenerateTransactionSetControlNumber()
    {
        return GenerateControlNumber(ControlNumberType.TransactionSetControlNumber);
    }

    private enum ControlNumberType
    {
        InterchangeControlNumber,
        GroupControlNumber,
        TransactionSetControlNumber
    }

    /// <summary>
    /// The lock serializes callers within this process only. The whole file is rewritten after
    /// every increment.
    /// </summary>
    private static string GenerateControlNumber(ControlNumberType controlNumberType)
    {
        lock (LockObject)
        {
            var state = LoadState();
            
            switch (controlNumberType)
            {
                case ControlNumberType.InterchangeControlNumber:
                    state.InterchangeControlNumber++;
                    SaveState(state);
                    // Interchange numbers are padded to nine digits, for example 42 becomes
                    // "000000042". Group and transaction-set numbers use six digits.
                    return state.InterchangeControlNumber.ToString("D9"); 
                case ControlNumberType.GroupControlNumber:
                    state.GroupControlNumber++;
                    SaveState(state);
                    return state.GroupControlNumber.ToString("D6");
                case ControlNumberType.TransactionSetControlNumber:
                    state.TransactionSetControlNumber++;
                    SaveState(state);
                    return state.TransactionSetControlNumber.ToString("D6"); 
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
