// Plain stand-in for the maker's disk-erase library (namespaces EraseWrapper, EraseWrapperUtils, DdmErase.DTO,
// DdmErase.Exceptions), which overwrites the internal disks' partitions before a secure-erase OS recovery. Erasing
// needs the Windows disk engine behind it: Init throws EraseException, and the caller takes its error path.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DdmErase.DTO;
using DdmErase.Exceptions;
using EraseWrapperUtils;

namespace DdmErase.DTO
{
    public class PartitionDTO
    {
        public string Type { get; set; }

        public bool Erasable { get; set; }
    }

    public class DiskDTO
    {
        public uint Index { get; set; }

        public List<PartitionDTO> Partitions { get; set; } = new List<PartitionDTO>();
    }
}

namespace DdmErase.Exceptions
{
    public class EraseException : Exception
    {
        public EraseException(string message) : base(message)
        {
        }
    }
}

namespace EraseWrapperUtils
{
    /// <summary>The log that the erase library writes to.</summary>
    public class EraseLogger
    {
    }
}

namespace EraseWrapper
{
    public class EraseWrapper : IDisposable
    {
        /// <summary>Progress in percent and the estimated seconds left.</summary>
        public delegate void ProgressChangeHandler(double progress, double timeRemaining);

        public event ProgressChangeHandler ProgressChangeEvent;

        /// <summary>The disks and partitions that can be erased.</summary>
        public List<DiskDTO> Init(EraseLogger logger, string tempPath, bool simulate)
        {
            throw new EraseException("The disk-erase engine is not available here.");
        }

        /// <summary>Erases the partitions marked Erasable.</summary>
        public Task Erase(List<DiskDTO> disks)
        {
            ProgressChangeEvent?.Invoke(0, 0);
            throw new EraseException("The disk-erase engine is not available here.");
        }

        public void Dispose()
        {
        }
    }
}
