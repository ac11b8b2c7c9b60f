namespace DRATEVEX.Updater
{
	using System;

	/// <summary>
	/// Marks a method that raises PropertyChanged for the property it is given (a code-analysis hint only).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
	}
}
