namespace Menu
{
	/// <summary>
	/// Вызывается при определении данных и заполнении меню
	/// </summary>
	public delegate void AddData_Handler(int i, int j);
}
