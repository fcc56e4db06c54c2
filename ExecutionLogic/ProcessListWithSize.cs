/*
 * Pairs a list of processes with MHL file paths and their total byte count, starting empty and at
 * zero.
 */
using System.Collections.Generic;
using IBusinessLogic.Entities.Process;
// ReSharper disable once CheckNamespace

public class ProcessListWithSize
{
    public List<string> MhlList;
    public List<IProcess> ProcessList;
    public long TotalSizeToProcess;

    public ProcessListWithSize()
    {
        MhlList = new List<string>();
        ProcessList = new List<IProcess>();
        TotalSizeToProcess = 0;
    }
}
