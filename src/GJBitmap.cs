/*
 * Keeps a software bitmap of Colors plus an optional byte mask, and shows it in the scene as a
 * grid of square textured tiles. SliceAndPutOnScreen must run first: it cuts data into tiles, and
 * the other drawing methods rely on the tile_size and tile arrays it sets up. DrawTexture2D and
 * DrawTransformedTexture2D write into data and the mask. DrawPixel, DrawHorizontalLine and
 * DrawCircle write into the tile textures and the mask. Changes to tile textures show only once
 * UpdateTiles applies the tiles flagged as changed.
 */
using UnityEngine;

[System.Serializable]
public class GJBitmap {

	/// <summary>
	/// Row-major pixels, index y * width + x; with width 10, pixel (3,2) is at index 23.
	/// </summary>
	public Color[] data;
	/// <summary>
	/// Indexed [x, y], unlike data; it is null when the bitmap was built without a mask.
	/// </summary>
	public byte[,] mask;
	protected int _w, _h;
	protected bool _use_mask;
	
	/// <summary>
	/// A drawn pixel sets the mask only when its alpha is strictly above this value, so faint
	/// pixels can colour the bitmap without marking the mask.
	/// </summary>
	public float mask_alpha_treshold;

	protected GameObject[,] tiles;
	protected Texture2D[,] tiles_tx;
	protected bool[,] tiles_need_update;
	protected int tiles_x;
	protected int tiles_y;
	protected int tile_size;
	protected int _x0;
	protected int _y0;
	protected int _z0;
	
    protected GameObject tile_prefab;
	
	public GJBitmap( int width, int height, bool use_mask) {
		_w = width;
		_h = height;
		_use_mask = use_mask;
		data = new Color[ width * height ];
		if (_use_mask) {
			mask = new byte[ width, height ];
		}
	}
	
	/// <summary>
	/// Copies the texture with its bottom-left at (x0, y0). Destination pixels outside the bitmap
	/// and fully transparent source pixels are skipped, so a partly offscreen or partly transparent
	/// sprite needs no clipping by the caller.
	/// </summary>
	public void DrawTexture2D( Texture2D t2d, int x0, int y0, byte mask_value) {
		Color[] d2 = t2d.GetPixels(0);
		int h2 = t2d.height;
		int w2 = t2d.width;
		
		for (int y2 = 0; y2 < h2; y2++) {
			int i2 = y2 * w2;
			int y = y0 + y2;
			// Starts one before the row's first pixel because i is incremented before the bounds
			// check, which keeps it in step with x even for skipped pixels.
			int i = y * _w + x0 - 1;
			
			for (int x2 = 0; x2 < w2; x2++) {
				var c = d2[i2++];
				
				i++;
				int x = x0 + x2;
				
				if (x < 0 || y < 0 || x >= _w || y >= _h)
					continue;
				if (c.a == 0)
					continue;
				
				data[ i ] = c;
				
				if ((_use_mask) && (c.a > mask_alpha_treshold))
					mask[x, y] = mask_value;
			}
		}
	}
	
	/// <summary>
	/// Rotates by rotation degrees about the texture centre placed at (x + w/2, y + h/2). It visits
	/// every pixel of the box around the four rotated corners and samples the nearest source pixel,
	/// so there are no holes, and samples falling outside the texture are skipped.
	/// </summary>
	public void DrawTransformedTexture2D( Texture2D t2d, int x, int y, float rotation, float scale, byte mask_value) {
		Color[] d2 = t2d.GetPixels(0);
		int h2 = t2d.height;
		int w2 = t2d.width;
		int h22 = h2/2;
		int w22 = w2/2;
		
		float cos = Mathf.Cos(-rotation/180*Mathf.PI);
		float sin = Mathf.Sin(-rotation/180*Mathf.PI);
		
		int rect_x1 = x+w22+Mathf.RoundToInt(-w22*cos-(-h22)*sin);
		int rect_y1 = y+h22+Mathf.RoundToInt(-w22*sin+(-h22)*cos);
		
		int rect_x2 = x+w22+Mathf.RoundToInt(w22*cos-(-h22)*sin);
		int rect_y2 = y+h22+Mathf.RoundToInt(w22*sin+(-h22)*cos);
		
		int rect_x3 = x+w22+Mathf.RoundToInt(w22*cos-h22*sin);
		int rect_y3 = y+h22+Mathf.RoundToInt(w22*sin+h22*cos);
		
		int rect_x4 = x+w22+Mathf.RoundToInt(-w22*cos-h22*sin);
		int rect_y4 = y+h22+Mathf.RoundToInt(-w22*sin+h22*cos);
		
		int rect_x_min = Mathf.Min( rect_x1, rect_x2, rect_x3, rect_x4 );
		int rect_y_min = Mathf.Min( rect_y1, rect_y2, rect_y3, rect_y4 );
		int rect_x_max = Mathf.Max( rect_x1, rect_x2, rect_x3, rect_x4 );
		int rect_y_max = Mathf.Max( rect_y1, rect_y2, rect_y3, rect_y4 );
		
		// Flipping sin turns the forward rotation used for the corners into the inverse one,
		// mapping each destination pixel back to its source pixel.
		sin = -sin;
		
		for (int y2 = rect_y_min; y2 <= rect_y_max; y2++) {
			int i = y2 * _w + rect_x_min - 1;
			int y3 = y2 - y - h22;
			
			for (int x2 = rect_x_min; x2 <= rect_x_max; x2++) {
				i++;
				if (x2 < 0 || y2 < 0 || x2 >= _w || y2 >= _h)
					continue;
				int x3 = x2 - x - w22;
				
				int ix3 = Mathf.RoundToInt(cos*x3-sin*y3) + w22;
				int iy3 = Mathf.RoundToInt(sin*x3+cos*y3) + h22;
				
				if (ix3 < 0 || iy3 < 0 || ix3 >= w2 || iy3 >= h2)
					continue;
				
				var c = d2[ ix3 + iy3 * w2 ];
				
				if (c.a == 0)
					continue;
				
				data[ i ] = c;
				
				if ((_use_mask) && (c.a > mask_alpha_treshold))
					mask[x2, y2] = mask_value;
			}
		}	
	}
	
	
	/// <summary>
	/// Fixes tile_size and the world origin for the other drawing methods. The tile counts round
	/// up; with width 100 and tile_size 32 there are 4 columns, the last covering pixels 96 to 127,
	/// and columns past 99 are padded with Color.clear.
	/// </summary>
	public void SliceAndPutOnScreen( GameObject prefab, int tile_size, int x0, int y0, int z0 ) {
		tiles_x = Mathf.CeilToInt(1f * _w / tile_size);
		tiles_y = Mathf.CeilToInt(1f * _h / tile_size);
		this.tile_size = tile_size;
		_x0 = x0;
		_y0 = y0;
		_z0 = z0;
		
		this.tile_prefab = prefab;
		
		tiles = new GameObject[ tiles_x, tiles_y ];
		tiles_need_update = new bool[ tiles_x, tiles_y ];
		tiles_tx = new Texture2D[ tiles_x, tiles_y ];
		
		// One buffer serves every tile; CreateTile puts it into the tile's texture before the next
		// tile overwrites it.
		var pixels = new Color[tile_size * tile_size];
		
		for (int rx = 0; rx < tiles_x; rx++)
			for (int ry = 0; ry < tiles_y; ry++) {
				tiles_need_update[rx,ry] = false;
				// ok pixel data is ready, let's do something about it
				
				bool has_content = false;
				for (int y = 0; y < tile_size; y++) {
					int ri = tile_size * y;
					int i = rx * tile_size + (ry * tile_size + y) * _w;
					
					for (int x = 0; x < tile_size; x++) {
						pixels[ri++] = (rx * tile_size + x < _w && ry * tile_size + y < _h) ? data[ i++ ] : Color.clear;
						if (!has_content && pixels[ri-1].a != 0)
							has_content = true;
					}
				}
				
				// save some performance/memory here
				// no need to create GameObject with transparent Texture if texture wont display anyway
				if (has_content) {
					CreateTile(rx, ry, pixels);
				} else {
					tiles[rx,ry] = null;
				}
			}
		
	}
	
	/// <summary>
	/// Places the tile one world unit per pixel from (_x0, _y0, _z0). Null data gives an
	/// all-transparent texture, since a new Color array holds zeros. Point filtering keeps pixels
	/// sharp, and Apply uploads the pixels.
	/// </summary>
	protected void CreateTile( int x, int y, Color[] pixel_data ) {
		if (pixel_data == null) {
			pixel_data = new Color[ tile_size*tile_size ]; // transparent texture
		}
	
		GameObject go2 = (GameObject)GameObject.Instantiate(
			tile_prefab, 
			new Vector3(
				_x0 + x * tile_size,
				_y0 + y * tile_size,
				_z0
			), 
			Quaternion.Euler( Vector3.zero )
		);
		
		Texture2D tx = new Texture2D(tile_size, tile_size);
		
		tx.SetPixels(
			pixel_data
		);

		go2.GetComponent<Renderer>().material.mainTexture = tx;
		
		tx.filterMode = FilterMode.Point;
		tx.Apply();
		
		tiles_tx[x, y] = tx;
		tiles[x, y] = go2;
	}
	
	/// <summary>
	/// Maps the pixel to its tile, e.g. tile_size 32 and x 70 give column 2, local x 6. Creates an
	/// empty tile when slicing skipped this one. data is left as it was, and the change shows only
	/// after UpdateTiles.
	/// </summary>
	public void DrawPixel( int x, int y, Color c, byte mask_value) {
		if (x < 0 || y < 0 || x >= _w || y >= _h)
			return;
		int rx = Mathf.FloorToInt(1f * x / tile_size);
		int ry = Mathf.FloorToInt(1f * y / tile_size);

		if (tiles_tx[rx, ry] == null) {
			CreateTile(rx, ry, null);
		} 
		
		int tile_x = x - rx * tile_size;
		int tile_y = y - ry * tile_size;

		tiles_need_update[rx, ry] = true;
		
		tiles_tx[rx, ry].SetPixel(tile_x, tile_y, c);
		
		if (_use_mask)
			mask[x, y] = mask_value;
		
	}
	
	/// <summary>
	/// Draws ln pixels rightwards from (x, y). Out-of-bounds pixels still advance x and ln, so a
	/// span partly off the left edge starts at the right place.
	/// </summary>
	public void DrawHorizontalLine( int x, int y, int ln, Color c, byte mask_value) {
		Texture2D tx = null;
		int rx, ry;
		int tile_x = 0;
		int tile_y = 0;
		
		ry = Mathf.FloorToInt(1f * y / tile_size);
		
		while (ln > 0) {
			if (x < 0 || y < 0 || x >= _w || y >= _h) {
				x++;
				ln--;
				continue;
			}
			if (tx == null) {
				rx = Mathf.FloorToInt(1f * x / tile_size);
				if (tiles_tx[rx, ry] == null) {
					CreateTile(rx, ry, null);
				} 
				
				tx = tiles_tx[rx, ry];

				tiles_need_update[rx, ry] = true;
				
				tile_x = x - rx * tile_size;
				tile_y = y - ry * tile_size;
			}
			
			tx.SetPixel(tile_x, tile_y, c);
			if (_use_mask)
				mask[x, y] = mask_value;
			
			x++;
			// On reaching the tile's right edge, the cached texture is dropped so the next pixel
			// looks up and, if needed, creates the next tile.
			if ((++tile_x) >= tile_size) {
				tx = null;
			}
			
			ln--;
		}
	}
	
	
	
	
	/// <summary>
	/// Midpoint circle: f tracks the error incrementally, y steps inward when f becomes
	/// non-negative, and each step plots all eight symmetric octant points, or four horizontal
	/// spans when filling. For radius 2 the loop runs twice, plotting (1,2) and (2,1) and their
	/// mirrors.
	/// </summary>
	public void DrawCircle( int x0, int y0, int radius, Color c, byte mask_value, bool do_fill) {
        int f = 1 - radius;
        int ddF_x = 1;
        int ddF_y = -2 * radius;
        int x = 0;
        int y = radius;
     
		if (do_fill) {
	        DrawHorizontalLine(x0 - radius, y0, radius*2, c, mask_value);
		} else {		
	        DrawPixel(x0 + radius, y0, c, mask_value);
	        DrawPixel(x0 - radius, y0, c, mask_value);
		}
		DrawPixel(x0, y0 + radius, c, mask_value);
        DrawPixel(x0, y0 - radius, c, mask_value);
     
        while(x < y)
        {
            // ddF_x == 2 * x + 1;
            // ddF_y == -2 * y;
            // f == x*x + y*y - radius*radius + 2*x - y + 1;
            if(f >= 0) 
            {
                y--;
                ddF_y += 2;
                f += ddF_y;
            }
            x++;
            ddF_x += 2;
            f += ddF_x;
			
			if (do_fill) {
				DrawHorizontalLine(x0 - x, y0 + y, x*2, c, mask_value);
				DrawHorizontalLine(x0 - x, y0 - y, x*2, c, mask_value);
				DrawHorizontalLine(x0 - y, y0 + x, y*2, c, mask_value);
				DrawHorizontalLine(x0 - y, y0 - x, y*2, c, mask_value);
			} else {			
	            DrawPixel(x0 + x, y0 + y, c, mask_value);
	            DrawPixel(x0 - x, y0 + y, c, mask_value);
	            DrawPixel(x0 + x, y0 - y, c, mask_value);
	            DrawPixel(x0 - x, y0 - y, c, mask_value);
	            DrawPixel(x0 + y, y0 + x, c, mask_value);
	            DrawPixel(x0 - y, y0 + x, c, mask_value);
	            DrawPixel(x0 + y, y0 - x, c, mask_value);
	            DrawPixel(x0 - y, y0 - x, c, mask_value);
			}
        }	
	}	
	
	
	/// <summary>
	/// Only tiles flagged since the last call are uploaded; every flag is then cleared.
	/// </summary>
	public void UpdateTiles() {
		for (int rx = 0; rx < tiles_x; rx++)
			for (int ry = 0; ry < tiles_y; ry++) {
				if (tiles_need_update[rx, ry]) {
					tiles_tx[rx, ry].Apply();
				}
				tiles_need_update[rx, ry] = false;
			}
	}
	
}
