# The run's setup, sourced by .ci/run and by a hand run (README): device paths map to
# folders of this machine, Mono's registry lives in a folder of the run, and the device's
# HKLM\Ident key exists, as on every device.
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$PWD/.run/registry}"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/ident"
[ -f "$MONO_REGISTRY_PATH/LocalMachine/ident/values.xml" ] || echo '<values/>' > "$MONO_REGISTRY_PATH/LocalMachine/ident/values.xml"
# A fresh machine gets the shipped default project (001_SELVETIX/Projects), which the recorder loads
# when LastProjName.rmt names no other. The root is found from this file (bash) or from .ci/run (sh).
prj_root="$(dirname "${BASH_SOURCE:-$0}")/.."
if [ ! -d "/Storage Card2/Projects/Default project" ] && [ -d "$prj_root/001_SELVETIX/Projects/Default project" ]; then
	mkdir -p "/Storage Card2/Projects"
	cp -r "$prj_root/001_SELVETIX/Projects/Default project" "/Storage Card2/Projects/"
fi
