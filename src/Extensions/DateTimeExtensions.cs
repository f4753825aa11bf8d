using System;

namespace Daltatra.CaravanCore.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Converts a <see cref="DateTime"/> object to its OLE Automation equivalent.
		/// As opposed to the standard <see cref="DateTime.ToOADate"/> this will not
		/// throw an <see cref="OverflowException"/>, instead it will return zero.
		/// </summary>
		/// <param name="dateTime">The <see cref="DateTime"/>.</param>
		/// <returns>A double representation of the given <see cref="DateTime"/>.</returns>
		public static double SafeToOADate(this DateTime dateTime)
		{
			try
			{
				return dateTime.ToOADate();
			}
			catch (OverflowException)
			{
				return 0;
			}
		}
	}
}
