using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;

namespace JalreTix
{
	internal class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// A named mutex allows a single agent per session; a second instance exits at once.
			using (var mutex = new Mutex(false, "JalreTixMutex"))
			{
				// A zero timeout tests ownership without waiting.
				if (mutex.WaitOne(0, false))
				{
					{
						// Start the Main Message Pump 
						System.Windows.Forms.Application.Run(new Context());
					}
				}
			}
		}
	}
}
