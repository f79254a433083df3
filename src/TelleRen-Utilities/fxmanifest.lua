fx_version 'cerulean'
game 'gta5'

client_script 'client/bin/Release/netstandard2.0/TelleRen-Utilities.Client.net.dll'
