/*
 * Holds an ordered string list that allows duplicates and converts it to and from a single
 * pipe-separated string. Loading either replaces or appends, and empty segments are dropped when
 * loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ArrayStorage
{
	private List<string>  _data = new List<string>();

	public ArrayStorage(){}
	
	public List<string> items{
		get{ return _data; }
	}
	
	public void Clear(){
		_data.Clear();
	}

    public int GetCount()
    {
        return _data.Count;
    }
	
	public bool Contains( string item ){
		return _data.Contains( item );
	}
	
	
	public void Add( string item ){
		_data.Add(item);
	}
	
	public bool AddIfUnique( string item ){
		if( _data.Contains( item ) ){
			return false;
		}
		_data.Add( item );
		return true;
	}
	
	public void Remove( string item ){
		_data.Remove(item);
	}
	
	public void FromGJCode( string s ){
		_FromGJCode( s, true );
	}
	
	public void AddFromGJCode( string s ){
		_FromGJCode(s, false );
	}
	
	
	/// <summary>
	/// Splitting "a||b|" gives a, empty, b, empty; the empty parts are skipped, so only a and b are
	/// added. When do_clean is set, the list is cleared only after the split succeeds.
	/// </summary>
	private void _FromGJCode( string s, bool do_clean ){
		string[] p = s.Split( "|"[0] );
		if( do_clean ){
			_data.Clear();
		}
		for( int i=0; i<p.Length; i++ ){
			if( p[i] == string.Empty ){
				continue;
			}
			_data.Add( p[i] );
		}
	}
	
	
	/// <summary>
	/// A pipe goes only between items, so a and b give "a|b" and an empty list gives an empty
	/// string.
	/// </summary>
	public string ToGJCode(){
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for( int i=0; i<_data.Count; i++ ){
			if( i > 0 ){
				sb.Append( "|" );
			}
			sb.Append( _data[i] );
		}
		
		return sb.ToString();
	}
	
	
	/// <summary>
	/// Replaces the contents only when list is non-null; a null list leaves the current items
	/// unchanged.
	/// </summary>
	public void AddRange( System.Collections.ArrayList list ){
		if( list != null ){
			_data.Clear();
			foreach( string item in list ){
				_data.Add( item );
			}
		}
	}
}
