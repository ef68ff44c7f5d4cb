namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Хранилище состояния клиента лицензирования: по одному объекту каждого типа.
	/// </summary>
	public interface ILicenseInformationAccessor
	{
		/// <returns>Объект был сохранен и прочитан.</returns>
		bool Load<T>(out T obj);

		void Save<T>(T obj);
	}
}
