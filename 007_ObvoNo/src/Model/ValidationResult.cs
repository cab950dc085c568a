/*
 * Collects the result of validating inputs: an overall flag, info text, accepted and failed
 * InputData items, and camera serial numbers in a HashSet, which drops duplicates.
 */
using System.Collections.Generic;

namespace ObvoNo.Model
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string Info { get; set; } = string.Empty;
        public List<InputData> Data { get; set; } = new List<InputData>();
        public List<InputData> Errors { get; set; } = new List<InputData>();
        public HashSet<string> SerialNoList { get; set; } = new HashSet<string>();
    }
}
