// The test exe's entry point, in place of the one xunit.v3 generates: as the runner returns, it
// starts a timer on a pool thread, and Mono aborts (exit code 134) when it shuts down while that
// timer is being made. Waiting a moment lets it be made, so the runner's result is the exit code.
static class Program
{
	static int Main(string[] args)
	{
		int result = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
		System.Threading.Thread.Sleep(100);
		return result;
	}
}
