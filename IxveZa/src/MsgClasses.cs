/*
 * Event delegates for completion, connection and arrived publications. Only the publish delegate
 * returns a bool.
 */
using System;
using MqttLib;

public delegate void CompleteDelegate(object sender, CompleteArgs e);
public delegate void ConnectionDelegate(object sender, EventArgs e);
public delegate bool PublishArrivedDelegate(object sender, PublishArrivedArgs e);
