/*
 * Holds the data for one item: its type, speed, spawn delay and position, model object, funnel
 * number and an id string. It also holds flags for the spawned, caught and deleted states. Either
 * of two setter methods fills the data in one call. Every property simply gets or sets its field,
 * with no checks.
 */
using UnityEngine;

public class NNItem : MonoBehaviour
{
	private NaughtyOrNiceScene.ItemType _type;
	private float _spawnInSec;
	private int _funnelNo;
	/// <summary>
	/// The id stays empty until a setter method or the id property assigns it.
	/// </summary>
	private string _guid = string.Empty;
	private Vector3 _rotation;
	private Vector3 _scale;
	private Vector3 _spawnPos = new Vector3(0f, 0f, 0f);
	private Vector3 _prevPos = new Vector3(0f, 0f, 0f);
	private GameObject _obj;
	/// <summary>
	/// This default of 10 holds only until a setter method or the speed property replaces it.
	/// </summary>
	private float _speed = 10f;
	private bool _spawned;
	private bool _deleted;
	private bool _cought;
		
	/// <summary>
	/// Leaves _funnelNo at its current value, which is 0 on a fresh component.
	/// </summary>
	public void NNItemSet(float speed, int weight, NaughtyOrNiceScene.ItemType itemType, GameObject model, float spawnInSec, Vector3 spawnPos)
	{
		_speed = speed;
		_type = itemType;
		_spawnInSec = spawnInSec;
		_spawnPos = spawnPos;
		// A new GUID is made on each call, so repeated calls give different ids.
		_guid = System.Guid.NewGuid().ToString();
		_obj = model;
	}
	
	public void NNItemSet2(float speed, GameObject model, NaughtyOrNiceScene.ItemType itemType, float spawnInSec, Vector3 spawnPos, int funnelNo)
	{
		_speed = speed;
		_spawnInSec = spawnInSec;
		_spawnPos = spawnPos;
		// This reads model.name, so a null model throws here before any of the remaining fields
		// are set.
		_guid = System.Guid.NewGuid().ToString() + "   " + model.name;
		_obj = model;
		_type = itemType;
		_funnelNo = funnelNo;
	}
	
	public bool spawned
	{
		get
		{
			return _spawned;
		}
		set
		{
			_spawned = value;
		}
	}
	
	public bool cought
	{
		get
		{
			return _cought;
		}
		set
		{
			_cought = value;
		}
	}
	
	public bool deleted
	{
		get
		{
			return _deleted;
		}
		set
		{
			_deleted = value;
		}
	}
	
	public GameObject obj
	{
		get
		{
			return _obj;
		}
		set
		{
			_obj = value;
		}
	}
	
	public Vector3 prevPos
	{
		get
		{
			return _prevPos;
		}
		set
		{
			_prevPos = value;
		}
	}
	
	public float spawnInSec
	{
		get
		{
			return _spawnInSec;
		}
		set
		{
			_spawnInSec = value;
		}
	}
	
	public Vector3 spawnPos
	{
		get
		{
			return _spawnPos;
		}
		set
		{
			_spawnPos = value;
		}
	}
	
	/// <summary>
	/// Assigning this property replaces the generated GUID-based id.
	/// </summary>
	public string id
	{
		get
		{
			return _guid;
		}
		set
		{
			_guid = value;
		}
	}
	
	public float speed
	{
		get
		{
			return _speed;
		}
		set
		{
			_speed = value;
		}
	}
	
	public Vector3 rotate
	{
		get
		{
			return _rotation;
		}
		set
		{
			_rotation = value;
		}
	}
	
	public Vector3 scale
	{
		get
		{
			return _scale;
		}
		set
		{
			_scale = value;
		}
	}
	
	public NaughtyOrNiceScene.ItemType itemType
	{
		get
		{
			return _type;
		}
		set
		{
			_type = value;
		}
	}
	
	public int funnelNo
	{
		get
		{
			return _funnelNo;
		}
		set
		{
			_funnelNo = value;
		}
	}
}
