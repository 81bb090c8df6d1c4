/*
 * Holds a backup path and its source path, with a hash of the backup path.
 */
using System;

namespace Install.Utilites
{
    class RollBackModel
    {
         public int HashCode => BackupPath.GetHashCode();
    
         public string BackupPath { get; set; }
         public string SourcePath { get; set; }
    }
}
