/*
 * Keeps a sparse three-dimensional set of boolean flags in jagged arrays indexed by x and then y,
 * with z packed 64 flags to each ulong word. Set grows the arrays on demand, using the reserve
 * sizes, which only ever grow, for newly created levels. Get treats any position outside the
 * allocated arrays as false. AllAction walks every allocated word and reports each set flag.
 */
using System;
using UnityEngine;

namespace VoxelImporter
{
	public class FlagTable3
	{
		private int bufferSize
		{
			// Number of 64-bit words needed to hold reserve.z flags, for example 130 flags need 3
			// words.
			get{ return Mathf.CeilToInt( (float)reserve.z / 64f ); }
		}
		private IntVector3 reserve;
		private ulong[][][] table;

		public FlagTable3( int reserveX=0, int reserveY=0, int reserveZ=0 )
		{
			this.reserve = new IntVector3( reserveX, reserveY, reserveZ );
		}

		public void Set( int x, int y, int z, bool flag )
		{
			// z selects a word and a bit within it, for example z=130 gives word 2, bit 2.
			int rayer = Mathf.FloorToInt(z / 64f);
			int bufferPos = z % 64;

			// Clearing a flag that was never stored needs no storage, so it returns before
			// anything is allocated.
			if( !flag )
			{
				if( table == null || x >= table.Length )
				{
					return;
				}
				if( table[x] == null || y >= table[x].Length )
				{
					return;
				}
				if( table[x][y] == null  || rayer >= table[x][y].Length )
				{
					return;
				}
			}

			// Widens the reserve so that arrays created below can hold this position.
			reserve = IntVector3.Max( reserve, new IntVector3( x+1, y+1, z+1 ) );


			if( table == null )
			{
				table = new ulong[reserve.x][][];
			}

			if( x >= table.Length )
			{
				var tempTable = new ulong[x+1][][];
				table.CopyTo( tempTable, 0 );
				table = tempTable;
			}
			if( table[x] == null )
			{
				table[x] = new ulong[reserve.y][];
			}

			if( y >= table[x].Length )
			{
				var tempTable = new ulong[y+1][];
				table[x].CopyTo( tempTable, 0 );
				table[x] = tempTable;
			}
			if( table[x][y] == null )
			{
				table[x][y] = new ulong[reserve.z];
			}

			// bufferSize comes from the updated reserve.z, which is at least z+1, so the new word
			// array always reaches the word at rayer.
			if( rayer >= table[x][y].Length )
			{
				var tempTable = new ulong[bufferSize];
				table[x][y].CopyTo( tempTable, 0 );
				table[x][y] = tempTable;
			}
			if( flag )
			{
				table[x][y][rayer] |= (ulong)1 << bufferPos;
			}
			else
			{
                                table[x][y][rayer] &= ~((ulong)1 << bufferPos);
			}
		}

		public void Set( IntVector3 pos, bool flag )
		{
			Set( pos.x, pos.y, pos.z, flag );
		}

		public bool Get( int x, int y, int z )
		{
			int rayer = Mathf.FloorToInt( z / 64f );
			int bufferPos = z % 64;

			if( table == null || x < 0 || x >= table.Length )
			{
				return false;
			}
			if( table[x] == null || y < 0 || y >= table[x].Length )
			{
				return false;
			}
			if( table[x][y] == null || rayer < 0 || rayer >= table[x][y].Length ){
				return false;
			}

			if( (table[x][y][rayer] & ((ulong)1 << bufferPos)) == (ulong)0 )
			{
				return false;
			}
			return true;
		}

		public bool Get( IntVector3 pos )
		{
			return Get( pos.x, pos.y, pos.z );
		}

		public void Clear()
		{
			table = null;
		}

		public void AllAction(Action<int,int,int> action)
		{
			if( table == null )
			{
				return;
			}
			for( int x=0; x<table.Length; x++)
			{
				if( table[x] == null )
				{
					continue;
				}
				for( int y=0; y<table[x].Length; y++ )
				{
					if( table[x][y] == null )
					{
						continue;
					}
					for( int r=0; r<table[x][y].Length; r++ )
					{
						// Each word is expanded back into its 64 z positions, so action runs in
						// ascending x, y, z order.
						for( int bufferIndex=0; bufferIndex<64; bufferIndex++ )
						{
							int z = r*64 + bufferIndex;
							if( Get( x,y,z ) )
							{
								action( x,y,z );
							}
						}
					}
				}
			}
		}
	}
}
