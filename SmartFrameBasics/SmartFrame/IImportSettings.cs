/*
 * Import callbacks for entry, completion and finalization, plus a hook that merges an imported
 * string-keyed dictionary and returns the result.
 */
using System.Collections.Generic;

namespace SmartFrame
{
    public interface IImportSettings
    {
        void OnImportEntry();
        void OnImportCompleted();
        void OnImportFinalized();

        Dictionary<string, object> OnImportMerge(Dictionary<string, object> importedList);
    }
}
