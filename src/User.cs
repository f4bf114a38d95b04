/*
 * Holds an account's raw data dictionary and its email. setData also saves that email to
 * PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

public class User {
    public Dictionary<string, object> data;
	public string email;
	
	public User() {
	}
	
	public User(Dictionary<string, object> d) {
        setData(d);
	}
	
	public void setData(Dictionary<string, object> d) {
        // If d has no email key, this throws before data is assigned.
        email = d["email"].ToString();
        data  = d;
        PlayerPrefs.SetString("loggedAccount", email);
	}
}
