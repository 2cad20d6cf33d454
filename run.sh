#!/usr/bin/env bash
# Starts one of the programs with what it needs from stubs/:
#   ./run.sh DAVupDoc [<template.tpl> <datafile> batch|cim]
#   ./run.sh TestDataGrid
#   ./run.sh DSServerMapExample
# Build first with ./build.sh. Without a display the forms run under Xvfb.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
prog="${1:?usage: ./run.sh DAVupDoc|TestDataGrid|DSServerMapExample [arguments]}"
shift
export ODBCSYSINI="$here/bin"
if [ -z "${DISPLAY:-}" ] && [ "$prog" != "DSServerMapExample" ]; then
	exec xvfb-run -a mono "$here/bin/$prog.exe" "$@"
fi
exec mono "$here/bin/$prog.exe" "$@"
