/*
 * Writes timing and memory lines to the console for a named view. Both stopwatches start at
 * construction. One measures time since creation or since the last ResetPerformanceCounters. The
 * other measures time since the previous log call, and every logging method restarts it.
 * CallerMemberName fills in the calling method's name.
 */
using System.Diagnostics;

namespace AlveNia.Mobile.ViewModel;

public class ViewWatch(string viewName)
{
    private readonly string _viewName = viewName;
    private Stopwatch _classWatch = Stopwatch.StartNew();
    private Stopwatch _intervalWatch = Stopwatch.StartNew();

    public void SetPerformanceInterval(string? message = null, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
    {
        Console.WriteLine($"[PERF][{_classWatch.ElapsedMilliseconds}]/[{_intervalWatch.ElapsedMilliseconds}] {_viewName} > {method}: {message ?? "done"}");
        _intervalWatch.Restart();
    }

    public void ShowPerformanceMessage(string message, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
    {
        Console.WriteLine($"[PERF][{_classWatch.ElapsedMilliseconds}]/[{_intervalWatch.ElapsedMilliseconds}] {_viewName} > {method}: {message}");
        _intervalWatch.Restart();
    }

    public void ShowUsedMemory(string? message = null, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
    {
        // Dividing bytes by 1,048,576 gives MB, so 5,242,880 bytes prints 5.00. Passing false
        // reads the total without forcing a collection.
        double memoryUsed = GC.GetTotalMemory(false) / (1024.0 * 1024);
        Console.WriteLine($"[MEMORY][GC Total Memory: {memoryUsed:F2} MB] {_viewName} > {method}: {message ?? "done"}");
        _intervalWatch.Restart();
    }

    public void ResetPerformanceCounters()
    {
        _classWatch.Restart();
        _intervalWatch.Restart();
    }
}
