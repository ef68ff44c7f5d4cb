namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// План лицензирования: остаток от деления на 2048 порога LicensingPlanModuleThreshold модуля 21009109.
	/// </summary>
	public enum LicensePlan
	{
	}
}
