/*
 * Calls the module's native runtime startup and shutdown routines. Each call prints any exception
 * and returns 1; if none is thrown it returns 0.
 */
using System;

public class CrtWrapper
{
	public static int minitialize()
	{
		int result = 0;
		try
		{
			Module1.__crt_dll_initialize();
		}
		catch (Exception e)
		{
			Console.WriteLine(e);
			result = 1;
		}		
		return result;
	}
	public static int mterminate()
	{
		int result = 0;
		try
		{
			Module1.__crt_dll_terminate();
		}
		catch (Exception e)
		{
			Console.WriteLine(e);
			result = 1;
		}		
		return result;
	}
}
