/*
 * Calendar handler contract: startable and disposable, and it also yields an unused colour string
 * for an employee ID.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Models;
using System;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ViewModels
{
	public interface ICalendarHandler : IHandler, IDisposable
	{
		string GetUnusedColour(int employeeID);
	}
}
