#!/bin/sh
# Starts the agent program under Mono (a server hosting it over SSH starts this file).
exec mono "$(dirname "$0")/Privobex.BuildMaster.Agent.exe" "$@"
