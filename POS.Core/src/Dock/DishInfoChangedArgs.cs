/*
 * Event payload that hands an array of Dish_Information_Array records to handlers through a plain
 * get/set property.
 */
using System;
using POS.Data.Response;

namespace POS.Core.Dock
{
    public class DishInfoChangedArgs : EventArgs
    {
		
		private Dish_Information_Array[] _dish_information_array;

		public Dish_Information_Array[] dish_information_array
		{
			get { return _dish_information_array; }
			set { _dish_information_array = value; }
		}
	}
}
