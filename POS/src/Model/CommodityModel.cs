/*
 * A cart line for display, holding a code, a name, a quantity and a unit price. Its subtotal is
 * computed on each read rather than stored.
 */
using Prism.Commands;
using Prism.Mvvm;

namespace POS.Model
{
    /// <summary>
    /// UI显示商品
    /// </summary>
    public class CommodityModel : BindableBase
    {
        public string UUID { get; set; }

        private string _CDR_NO;
        /// <summary>
        /// 商品编码
        /// </summary>
        public string CDR_NO
        {
            get { return _CDR_NO; }
            set { SetProperty(ref _CDR_NO, value); }
        }

        private string _tradeName;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string TradeName
        {
            get { return _tradeName; }
            set { SetProperty(ref _tradeName, value); }
        }

        /// <summary>
        /// A new line starts at quantity 1.
        /// </summary>
        private int _number = 1;
        /// <summary>
        /// 商品数量
        /// </summary>
        public int Number
        {
            get { return _number; }
            set
            {
                SetProperty(ref _number, value);

                // Subtotal has no backing field, so Number and UnitPrice each raise its change
                // notice themselves; this notice is raised even when SetProperty saw no change.
                RaisePropertyChanged(nameof(Subtotal));
            }
        }

        private double _unitPrice;
        /// <summary>
        /// 商品单价
        /// </summary>
        public double UnitPrice
        {
            get { return _unitPrice; }
            set
            {
                SetProperty(ref _unitPrice, value);

                RaisePropertyChanged(nameof(Subtotal));
            }
        }
        /// <summary>
        /// 应付金额 - 小计
        /// </summary>
        public double Subtotal
        {
            // For example, UnitPrice 12.5 with Number 3 gives 37.5.
            get { return UnitPrice * Number; }
        }
    }
}
