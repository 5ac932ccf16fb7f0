/*
 * Shows Plug and Play data at three levels. The button fills the first list with device classes,
 * picking a class fills the second list with that class's devices, and picking a device fills the
 * third list with its memory, port, DMA and IRQ resources. Class names in listBox1 and
 * descriptions in DevCl are kept at matching indexes, and a device's position in listBox2 is
 * passed back as its enumeration index. Resources are read through DevResources' shared static
 * state, so each resource type runs Open, then Extract until done, then Close before the next type
 * is opened.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DevInfo;
using DevClasses;

namespace SDMan
{
	public class WinForm : System.Windows.Forms.Form
	{

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.ListBox listBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Holds class descriptions in the same order as the listBox1 items, so one SelectedIndex
		/// addresses both; button1_Click rebuilds it.
		/// </summary>
		private ArrayList DevCl;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.ListBox listBox3;

		public WinForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.listBox2 = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.button1 = new System.Windows.Forms.Button();
			this.listBox3 = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(8, 24);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(304, 264);
			this.listBox1.TabIndex = 0;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			// 
			// listBox2
			// 
			this.listBox2.Location = new System.Drawing.Point(328, 24);
			this.listBox2.Name = "listBox2";
			this.listBox2.Size = new System.Drawing.Size(296, 134);
			this.listBox2.TabIndex = 1;
			this.listBox2.SelectedIndexChanged += new System.EventHandler(this.listBox2_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(112, 312);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Class Description:";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(216, 304);
			this.textBox2.Name = "textBox2";
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(256, 20);
			this.textBox2.TabIndex = 4;
			this.textBox2.Text = "";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(552, 304);
			this.button2.Name = "button2";
			this.button2.TabIndex = 6;
			this.button2.Text = "Close";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Device Classes:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(328, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "Devices:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(328, 176);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 9;
			this.label4.Text = "Resources:";
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(480, 304);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(64, 32);
			this.linkLabel1.TabIndex = 10;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Ivan Petrov";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(8, 296);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 32);
			this.button1.TabIndex = 11;
			this.button1.Text = "Enumerate Classes";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// listBox3
			// 
			this.listBox3.Location = new System.Drawing.Point(328, 192);
			this.listBox3.Name = "listBox3";
			this.listBox3.Size = new System.Drawing.Size(296, 95);
			this.listBox3.TabIndex = 12;
			// 
			// WinForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(632, 333);
			this.Controls.Add(this.listBox3);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBox2);
			this.Controls.Add(this.listBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "WinForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Device Information";
			this.Load += new System.EventHandler(this.WinForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new WinForm());
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// This is the form passed to Application.Run, so closing it ends the message loop and
			// the program.
			this.Close();
		}

		private void WinForm_Load(object sender, System.EventArgs e)
		{
			
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int result = 0;
			uint MemberIndex = 0;
			System.Text.StringBuilder value = new System.Text.StringBuilder("");
			
			// Индекс выбранного в ListBox1 класса неотрицательный
			if (this.listBox1.SelectedIndex< 0) return;
			
			// This works only after button1_Click has filled DevCl, because the index is shared
			// with listBox1.
			this.textBox2.Text = this.DevCl[this.listBox1.SelectedIndex].ToString();
			
			// Очистка листбоксов
			this.listBox2.Items.Clear();
			this.listBox3.Items.Clear();

			// Перебор устройств данного класса и вывод информации о них
			while (true)
			{
				// Codes handled: -1 ends the list, -2 means an unknown class name; any other code
				// adds the index (with an empty name when none was read), so the list position
				// stays the enumeration index.
				result = DevInfo.DeviceInfo.EnumerateDevices(MemberIndex, 
					this.listBox1.Items[this.listBox1.SelectedIndex].ToString(), value);
				MemberIndex++;
				if (result == -2) 
				{
					this.listBox2.Items.Add("Incorrect name of Class");
					return;
				}
				if (result == -1) return; // Устройств с таким индексом больше нет
				this.listBox2.Items.Add(value.ToString());
				// Обновление списка
				this.listBox2.Refresh();
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			int result;
			bool flag = false;
			UInt32 MemberIndex = 0; // Индекс класса

			// A new list on each click keeps the descriptions aligned with the freshly cleared
			// listBox1.
			this.DevCl = new ArrayList();

			// Удаление всех пунктов списков
			this.listBox1.Items.Clear();
			this.listBox2.Items.Clear();
			this.listBox3.Items.Clear();

			// While the list is disabled, the user cannot select in it, so the device handler does
			// not run against partly filled lists.
			this.listBox1.Enabled = false;
			while (true)
			{
				// New builders are needed on each pass because the builder objects themselves are
				// stored at 833 and 834; reusing one would make every entry show the last text
				// written.
				System.Text.StringBuilder name = new System.Text.StringBuilder("");
				System.Text.StringBuilder value = new System.Text.StringBuilder("");
				result = DevClasses.ClassInfo.EnumerateClasses(MemberIndex, 
					name, value ,ref flag);
				// CR_NO_SUCH_VALUE ends the enumeration; other codes than CR_SUCCESS skip that class
				// index.
				if (result == DevResources.CR_NO_SUCH_VALUE) break; // Выход при выходе за границы индексов
				MemberIndex++;
				if (result != DevResources.CR_NO_SUCH_VALUE)
				{
					// При ошибке - переход к следующему классу
					if (result != DevResources.CR_SUCCESS) continue;
				}
				// Only classes for which EnumerateClasses set flag are shown; skipped classes take
				// no slot, so the indexes of listBox1 and DevCl stay equal.
				if (flag)
				{
					this.listBox1.Items.Add(name);
					this.DevCl.Add(value);
					this.listBox1.Refresh();
				}
			}
			this.listBox1.Enabled = true;
		}

		private void listBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.listBox2.SelectedIndex < 0) return;
			int SizeRes = 0;
			int DeviceIndex=0;

			// Удаление всего из листбокса 3
			this.listBox3.Items.Clear();

			bool NextResExist = false;
			DevResources.IO_DES IO_Des = new DevResources.IO_DES();
			DevResources.IO_RANGE IO_Range = new DevResources.IO_RANGE();
			DevResources.DMA_DES DMA_Des = new DevResources.DMA_DES();
			DevResources.DMA_RANGE DMA_Range = new DevResources.DMA_RANGE();
			DevResources.IRQ_DES IRQ_Des= new DevResources.IRQ_DES();
			DevResources.IRQ_RANGE IRQ_Range = new DevResources.IRQ_RANGE();
			DevResources.MEM_DES MEM_Des = new DevResources.MEM_DES();
			DevResources.MEM_RANGE MEM_Range = new DevResources.MEM_RANGE();
			
			IntPtr ptr;
			ptr = IntPtr.Zero;

			// Each enumeration index got exactly one item in listBox2, so the selected position is
			// the index that OpenResources passes to SetupDiEnumDeviceInfo.
			DeviceIndex = this.listBox2.SelectedIndex;

			// Диапазоны памяти устройства
			if (DevResources.OpenResources(DevResources.ResType_Mem, listBox1.SelectedItem.ToString(), DeviceIndex))
			{
				this.listBox3.Items.Add("Memory:");
				do
				{
					// Each call copies the current descriptor into FBufForRes and moves to the
					// next one; a negative size skips the decoding, and a false NextResExist ends
					// the loop.
					SizeRes = DevResources.ExtractResourceInfo(ref NextResExist);
					if (SizeRes > 0)
					{
						// The descriptor header sits at the start of the buffer, and its range
						// records follow at offset sizMEM_HEADER, each MD_Type bytes apart.
						Marshal.PtrToStructure(DevResources.FBufForRes, MEM_Des);
						this.listBox3.Items.Add(MEM_Des.MD_Alloc_Base.ToString("X8"
							) + " - " + MEM_Des.MD_Alloc_End.ToString("X8"));
						// The loop count is the bytes after the header divided by the stride; for
						// example, SizeRes 80 and MD_Type 48 give (80 - 32) / 48 = 1, so one
						// record is read at offset 32.
						for(int Index=0; Index < (SizeRes - DevResources.sizMEM_HEADER) / MEM_Des.MD_Type; Index++)
						{
							ptr = new IntPtr(DevResources.FBufForRes.ToInt64() 
								+ DevResources.sizMEM_HEADER + Index * MEM_Des.MD_Type);
							Marshal.PtrToStructure(ptr, MEM_Range);
							// A range is listed only when both bounds are nonzero and Min is below
							// Max.
							if ((MEM_Range.MR_Min != 0) && (MEM_Range.MR_Max != 0) 
								&& (MEM_Range.MR_Min < MEM_Range.MR_Max))
							{
								this.listBox3.Items.Add(MEM_Range.MR_Min.ToString("X8"
									) + " - " + MEM_Range.MR_Max.ToString("X8"));
							}
						}
					}
				} while (NextResExist);
				this.listBox3.Items.Add("");
				}
			// Close runs whether Open succeeded or not, because most failure paths in
			// OpenResources leave FResourceOpen set, and the next Open would then return false at
			// once.
			DevResources.CloseResources();

			// Порты ввода-вывода устройства
			if (DevResources.OpenResources(DevResources.ResType_IO, listBox1.SelectedItem.ToString(), DeviceIndex))
			{
				this.listBox3.Items.Add("Ports:");
				do
				{
					SizeRes = DevResources.ExtractResourceInfo(ref NextResExist);
					if (SizeRes > 0)
					{
						Marshal.PtrToStructure(DevResources.FBufForRes, IO_Des);
						this.listBox3.Items.Add(IO_Des.IOD_Alloc_Base.ToString("X4"
							) + " - " + IO_Des.IOD_Alloc_End.ToString("X4"));
						// This uses the same layout as memory, with a 28-byte header and records
						// IOD_Type bytes apart; for example, SizeRes 68 and IOD_Type 40 give (68 -
						// 28) / 40 = 1 record.
						for (int Index=0; Index < (SizeRes - DevResources.sizIO_HEADER) / IO_Des.IOD_Type; Index++)
						{
							ptr = new IntPtr(DevResources.FBufForRes.ToInt64() 
								+ DevResources.sizIO_HEADER + Index * IO_Des.IOD_Type);
							Marshal.PtrToStructure(ptr, IO_Range);
							if ((IO_Range.IOR_Min != 0) && (IO_Range.IOR_Max != 0) 
								&& (IO_Range.IOR_Min < IO_Range.IOR_Max))
							{
								this.listBox3.Items.Add(IO_Range.IOR_Min.ToString("X"
									) + " - " + IO_Range.IOR_Max.ToString("X"));
							}
						}
					}
				} while (NextResExist);
				this.listBox3.Items.Add("");
				}
			DevResources.CloseResources();
			// Каналы DMA устройства
			if (DevResources.OpenResources(DevResources.ResType_DMA, listBox1.SelectedItem.ToString(), DeviceIndex))
			{
				this.listBox3.Items.Add("DMA:");
				do
				{
					SizeRes = DevResources.ExtractResourceInfo(ref NextResExist);
					if (SizeRes > 0)
					{
						Marshal.PtrToStructure(DevResources.FBufForRes, DMA_Des);
						// This shows the allocated channel, then decodes the range records that
						// follow the 16-byte header.
						this.listBox3.Items.Add("DMA Chan.:" + DMA_Des.DD_Alloc_Chan.ToString("D"));
						for (int Index = 0; Index < (SizeRes - DevResources.sizDMA_HEADER) / DMA_Des.DD_Type; Index++)
						{
							ptr = new IntPtr(DevResources.FBufForRes.ToInt64() 
								+ DevResources.sizDMA_HEADER + Index * DMA_Des.DD_Type);
							Marshal.PtrToStructure(ptr, DMA_Range);
							if ((DMA_Range.DR_Min != 0) && (DMA_Range.DR_Max != 0) 
								&& (DMA_Range.DR_Min < DMA_Range.DR_Max))
							{
								this.listBox3.Items.Add(DMA_Range.DR_Min.ToString("D"
									) + " - " + DMA_Range.DR_Max.ToString("D"));
							}
						}
					}
				} while (NextResExist);
				this.listBox3.Items.Add("");
				}
			DevResources.CloseResources();
			// Прерывания устройства
			if (DevResources.OpenResources(DevResources.ResType_IRQ, listBox1.SelectedItem.ToString(), DeviceIndex))
			{
				this.listBox3.Items.Add("IRQ:");
				do
				{
					SizeRes = DevResources.ExtractResourceInfo(ref NextResExist);
					if (SizeRes > 0)
					{
						Marshal.PtrToStructure(DevResources.FBufForRes, IRQ_Des);
						this.listBox3.Items.Add( IRQ_Des.IRQD_Alloc_Num.ToString("D"));
						for(int Index=0; Index < (SizeRes - DevResources.sizIRQ_HEADER) / IRQ_Des.IRQD_Type; Index++)
						{
							ptr = new IntPtr(DevResources.FBufForRes.ToInt64() 
								+ DevResources.sizIRQ_HEADER + Index * IRQ_Des.IRQD_Type);
							Marshal.PtrToStructure(ptr, IRQ_Range);
							// A range is also hidden when either end equals the allocated IRQ; for
							// example, with 11 allocated, range 10 - 11 is hidden and 3 - 5 is
							// shown.
							if ((IRQ_Range.IRQR_Min != 0) && (IRQ_Range.IRQR_Max != 0) 
								&& (IRQ_Range.IRQR_Min !=IRQ_Des.IRQD_Alloc_Num) 
								&& (IRQ_Range.IRQR_Max != IRQ_Des.IRQD_Alloc_Num))
							{
								this.listBox3.Items.Add(IRQ_Range.IRQR_Min.ToString("D"
									) + " - " + IRQ_Range.IRQR_Max.ToString("D"));
							}
						}
					}
				} while (NextResExist);
				}
			// This last Close also frees the buffer left by the final ExtractResourceInfo call,
			// and releases any handles that are still open.
			DevResources.CloseResources();
			
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("www.author-site.example");		
		}
	}
}
