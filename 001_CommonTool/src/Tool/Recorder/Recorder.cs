/*
 * Contracts for collecting items and saving them, and for types that produce a CSV header line and
 * a CSV data line.
 */
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace CommonTool.Tool.Recorder
{
    public interface IRecorder<T>
    {
        void Add(T data);
        void Save();
    }

    public interface ICsvFormatable
    {
        string ToTitleCsvString();
        string ToCsvString();
    }
}
