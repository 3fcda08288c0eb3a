using System;

namespace DshApp
{
	#region 構造体の宣言
	/// <summary>
	/// DLLとのインターフェース構造体
	/// </summary>
	public struct DSHMSG {
		/// <summary>
		/// Keep the field order, because structs lay out sequentially by default and this layout is
		/// shared with the DLL.
		/// </summary>
		public uint		stream;		//ストリーム(符号なし4ﾊﾞｲﾄ整数)
		public uint		function;		//ファンクション(　〃　)
		public uint		wbit;			//Ｗビット(符号なし2ﾊﾞｲﾄ整数)
		public int		length;		//ブロック長：　未処理ブロック数(　〃　)
		public IntPtr	buffer;		//メモリポインタ
		public int		error;			//エラーフラグ	： 未処理インデックス(　〃　)
		public int		next;			//次ブロックオフセットアドレス
		public int		txtp;			//活性領域上メッセージ位置
		public int		txtc;			//活性領域上メッセージ長
		public int		work1;			//計算用ワーク		
		public int		work2;			//計算用ワーク
		public uint	sybt;			//未処理システムバイト
		public int		device;		//接続機器＋方向
		public int		trid;
	}

	public struct T_ICODE_NAME {
		public	int		icode;
		public	string	iname;
	}
	#endregion 構造体の宣言
}
